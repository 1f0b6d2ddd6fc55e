/*
 * Levels: Detail, or summarised by PriceBsType, Symbol or Security.
 */
namespace Puzzle.Predefine.Domains.Services.Order
{
    public enum SummaryEnum
    {
        Detail = 0,
        PriceBsType = 1,
        Symbol = 2,
        Security = 3
    }
}
