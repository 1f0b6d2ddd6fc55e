/*
 * Show one or two days; -1 means none.
 */
namespace QuikVol.Enums
{
    public enum ShowDayModeEnum
    {
        None = -1,
        ShowOneDay = 1,
        ShowTwoDays = 2
    }
}
