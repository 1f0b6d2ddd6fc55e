namespace Puzzle.Predefine.Services.Enum
{
    /// <summary>
    /// 交易时间类型,用于区分交易类型,如现货晚盘夜盘等
    /// </summary>
    public enum TradingSessionType
    {
        // ReSharper disable once InconsistentNaming
        Undefined,

        /// <summary>
        /// 正常交易时间,正价交易
        /// </summary>
        Normal,

        /// <summary>
        /// 晚市交易时间,正价交易
        /// </summary>
        AfterHour,

        /// <summary>
        /// 晚市交易时间,不能交易SH合约,仅仅用于观察价格
        /// </summary>
        AfterHour_NoTradeSH
    }
}
