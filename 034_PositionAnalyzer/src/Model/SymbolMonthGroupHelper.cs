/*
 * Groups positions by the Month of their option symbol info from the symbol-info service.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;
using PositionAnalyzer.DataStruct;
using System.Collections.Generic;

namespace PositionAnalyzer.Model
{
    class SymbolMonthGroupHelper : GroupHelperBase
    {
        public SymbolMonthGroupHelper(ISymbolInfoService symbolInfoService) 
            : base(symbolInfoService)
        {
        }

        public override string GetGrouping(string symbol)
        {
            if (symbolInfoService.GetSymbolInfo(symbol) is OptionSymbolInfo symbolInfo)
            {
                return symbolInfo.Month;
            }

            // Symbols whose info is not OptionSymbolInfo map to an empty key.
            return string.Empty;
        }

        public override Dictionary<string, List<PositionCache>> GetGrouping(IEnumerable<PositionCache> list)
        {
            var dictionary = new Dictionary<string, List<PositionCache>>();
            foreach (PositionCache position in list)
            {
                // Empty keys are kept, so all non-option positions end up together under "".
                var key = GetGrouping(position.Symbol);
                if (!dictionary.ContainsKey(key))
                {
                    dictionary.Add(key, new List<PositionCache>());
                }
                dictionary[key].Add(position);
            }
            return dictionary;
        }

        public override string GetGrouping(PositionCache position)
        {
            return GetGrouping(position.Symbol);
        }
    }
}
