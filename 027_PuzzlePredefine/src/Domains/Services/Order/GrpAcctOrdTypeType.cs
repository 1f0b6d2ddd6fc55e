/*
 * Values start at 10, so default 0 matches no member.
 */
namespace Puzzle.Predefine.Domains.Services.Order
{
    public enum GrpAcctOrdTypeType
    {
        DefinedQty = 10,
        Multiplier = 11,
        AutoOpenClose = 21,
        AssignQty = 22
    }
}
