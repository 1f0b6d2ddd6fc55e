/*
 * Tags margin data as real-time, queried, or a response.
 */
namespace Puzzle.Predefine.Domains.Services.Order
{
    public enum MarginDataType
    {
        RealTime = 0,
        Query = 1,
        Response = 2,
    }
     
}
