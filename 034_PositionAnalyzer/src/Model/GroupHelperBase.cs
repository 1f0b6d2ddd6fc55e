/*
 * Base class for strategies that turn a position or symbol into a grouping key. The list overload
 * builds the key-to-positions map from those keys, and every subclass needs the symbol-info
 * service.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using PositionAnalyzer.DataStruct;

namespace PositionAnalyzer.Model
{
    abstract class GroupHelperBase
    {
        protected ISymbolInfoService symbolInfoService;
        public abstract Dictionary<string, List<PositionCache>> GetGrouping(IEnumerable<PositionCache> list);
        public abstract string GetGrouping(PositionCache position);
        public abstract string GetGrouping(string symbol);
        /// <summary>
        /// Private, so subclasses must call the protected constructor and pass the service.
        /// </summary>
        GroupHelperBase()
        {

        }

        protected GroupHelperBase(ISymbolInfoService symbolInfoService)
        {
            this.symbolInfoService = symbolInfoService;
        }
    }
}
