namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// An entry of a symbol's price list (volume at each price); the quote service gives none yet.
    /// </summary>
    public class PriceListData
    {
    }
}
