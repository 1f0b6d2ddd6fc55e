/*
 * Neither member has an explicit value, so by C# default Absolute is 0 and Relative is 1.
 */
namespace Puzzle.Predefine.Services.Enum
{
    /// <summary>
    /// 时间段和日的关系
    /// </summary>
    public enum SessionDayRelate
    {
        Absolute,
        Relative
    }
}
