namespace FuturesMarketGrid.DataStruct
{
    /// <summary>
    /// 账户信息
    /// </summary>
    class PositionCache
    {
        /// <summary>
        /// 账户+品种 关键字
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 品种
        /// </summary>
        public string Symbol { get; set; }
        /// <summary>
        /// 多头开仓委托
        /// </summary>
        public int WorkingLong { get; set; }

        /// <summary>
        /// 空头开仓委托
        /// </summary>
        public int WorkingShort { get; set; }
        /// <summary>
        /// 净持仓
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// 多头持仓
        /// </summary>
        public int LongQuantity { get; set; }
        /// <summary>
        /// 空头持仓
        /// </summary>
        public int ShortQuantity { get; set; }
    }
}
