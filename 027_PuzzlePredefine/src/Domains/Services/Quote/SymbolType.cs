/*
 * Quote symbol categories; Undefined is 0, so an unset field reads as no category.
 */
namespace Puzzle.Predefine.Domains.Services.Quote
{
    public enum SymbolType
    {
        Undefined = 0,
        Stock = 1,
        Futures = 2,
        Options = 3,
        BenchMark = 4,
        Spot = 5,
        BidAsk = 6,
        DW = 7,
        FutureCombination = 8,
        StockTheDouble = 9
    }
}
