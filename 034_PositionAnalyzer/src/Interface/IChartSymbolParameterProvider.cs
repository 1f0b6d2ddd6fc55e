using PositionAnalyzer.DataStruct;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PositionAnalyzer.Interface
{
    /// <summary>
    /// What the analyzer reads from its position filter: the checked positions to query, and when
    /// they change.
    /// </summary>
    public interface IChartSymbolParameterProvider
    {
        DisplayTypeEnum DisplayType { get; set; }

        bool IsInSession { get; }

        int TickSizeDecimals { get; }

        event Action<IChartSymbolParameterProvider> ItemsSourceUpdate;

        event Action<IChartSymbolParameterProvider> CheckedUpdate;

        Task<Dictionary<string, List<QuerySymbolParameters>>> GetSymbolParameter();
    }
}
