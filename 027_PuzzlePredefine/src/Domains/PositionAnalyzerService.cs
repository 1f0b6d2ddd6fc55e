/*
 * Holds position-analysis results: a dictionary from a decimal key to one row of underlying price,
 * current and forward profit-and-loss, Delta, Gamma, Theta, Vega, Rho and Theory values, with an
 * integer Shock and an untyped State carried alongside the rows.
 */
namespace Puzzle.Predefine.Domains
{
        using System.Collections.Generic;

        public class PositionAnalyzerDataCollection : Dictionary<decimal, PositionAnalyzerData>
        {
            public int Shock { get; set; }
            public object State { get; set; }
        }

        public class PositionAnalyzerData
        {
            public string Symbol { get; set; }
            public decimal GapPercent { get; set; }
            public decimal UnderlyingPrice { get; set; }
            public decimal CurrentPNL { get; set; }
            public decimal ForwardPNL { get; set; }
            public decimal Delta { get; set; }
            public decimal Gamma { get; set; }
            public decimal Theta { get; set; }
            public decimal Vega { get; set; }
            public decimal Rho { get; set; }
            public decimal Theory { get; set; }
        }
}
