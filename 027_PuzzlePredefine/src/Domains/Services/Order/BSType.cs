/*
 * Order side codes; Undefined is 4, not 0, so default(BSType) is Buy.
 */
namespace Puzzle.Predefine.Domains.Services.Order
{
    public enum BSType
    {
        Buy = 0,
        Sell = 1,
        Quote = 2, // Bid + Offer
        Composite = 3, // Composite
        Undefined = 4
    }
}
