/*
 * Each period's value equals its length in seconds; zero means none.
 */
namespace QuikVol.Enums
{
    public enum PeriodModeEnum
    {
        None = 0,
        OneSecond = 1,
        FiveSeconds = 5,
        TenSeconds = 10,
        FifteenSeconds = 15,
        ThirtySeconds = 30
    }
}
