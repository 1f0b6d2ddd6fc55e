/*
 * Picks the grouping strategy for a filter type and returns a new instance on every call.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using PositionAnalyzer.DataStruct;

namespace PositionAnalyzer.Model
{
    static class GroupHelperFactory
    {
        public static GroupHelperBase GetFilter(ISymbolInfoService symbolInfoService, FiltersGroupTypeEnum filtersGroupTypeEnum)
        {
            switch (filtersGroupTypeEnum)
            {
                case FiltersGroupTypeEnum.ExpirationDate:
                    return new ExpirationDateGroupHelper(symbolInfoService);

                case FiltersGroupTypeEnum.SymbolMonth:
                // SymbolMonth and any enum value not listed above fall back to grouping by the
                // symbol's month.
                default:
                    return new SymbolMonthGroupHelper(symbolInfoService);
            }
        }
    }
}
