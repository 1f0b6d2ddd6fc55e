/*
 * Distinguishes a normal account (0) from a group account (1).
 */
namespace Puzzle.Predefine.Domains.Services.Order
{
    public enum AccountGroupType
    {
        Normal = 0,
        Group = 1
    }
}
