namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// Undefined is 0.
    /// </summary>
    public enum SymbolType
    {
        Undefined = 0,
        Stock = 1,
        Futures = 2,
        Options = 3,
        /// <summary>A benchmark (index) symbol: RTD copies lay it out as a future (016).</summary>
        BenchMark = 4
    }
}
