/*
 * Three day kinds with explicit values 0, 1 and 2.
 */
namespace Puzzle.Predefine.Services.Enum
{
    /// <summary>
    /// 日历类型，用于区分当天是交易日、周末、节假日等
    /// </summary>
    public enum CalendarDayType
    {
        TradingDay = 0,

        Weekend = 1,

        SpecialHoliday = 2
    }
}
