/*
 * Option right: call or put, with Undefined as the zero default.
 */
namespace Puzzle.Predefine.Domains.Services.Quote
{
    public enum CallPutTypeEnum
    {
        Undefined = 0,
        Call = 1,
        Put = 2
    }
}
