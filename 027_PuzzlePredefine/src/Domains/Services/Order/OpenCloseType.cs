/*
 * Open and close instructions for an order, from plain Open and Close through today and yesterday,
 * cover, roll, exercise and automatic variants, numbered without gaps from -1 to 33.
 */
namespace Puzzle.Predefine.Domains.Services.Order
{
    public enum OpenCloseType
    {
        /// <summary>
        /// Unknown is -1 so that 0 stays None, the value a default-initialised field holds.
        /// </summary>
        Unknown = -1,
        None = 0,
        Open = 1,
        Close = 2,
        Auto = 3,
        CoveredFlag_Open = 4,
        CoveredFlag_Close = 5,
        Auto2 = 6,
        Rolled = 7,
        DayTradeOpen = 8,
        CloseToday = 9,
        CloseYesterday = 10,
        CloseT = 11,
        CloseY = 12,
        OpenToday = 13,
        Cross = 14,
        ROLLClose = 15,
        CloseTodayFirst = 16,
        CloseYesterdayFirst = 17,
        CloseTodayOnly = 18,
        CloseSpread = 19,
        CloseSpreadFirstByDate = 20,
        AutoOpen = 21,
        AutoClose = 22,
        AutoCloseToday = 23,
        AutoCloseYesterday = 24,
        AutoCover = 25,
        AutoCoverToday = 26,
        AutoCoverYesterday = 27,
        CoveredCall = 28,
        SmartCover = 29,
        CloseCoverExercise = 30,
        ExerciseClose = 31,
        GiveUpExerciseClose = 32,
        CloseOpen = 33
    }
}
