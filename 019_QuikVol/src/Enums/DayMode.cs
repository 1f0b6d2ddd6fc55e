/*
 * Add or subtract days, and modes counting one, two or five days.
 */
namespace QuikVol.Enums
{
    public enum DayDirection
    {
        Add,
        Subtract
    }

    public enum DayModeEnum
    {
        OneDay = 1,
        TwoDays = 2,
        FiveDays = 5
    }
}
