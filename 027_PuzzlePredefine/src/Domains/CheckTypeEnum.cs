/*
 * Three numeric check kinds: none, integer, or floating point.
 */
namespace Puzzle.Predefine.Domains
{
    public enum CheckTypeEnum
    {
        None = 0,

        Integer = 1,

        Floating = 2
    }
}
