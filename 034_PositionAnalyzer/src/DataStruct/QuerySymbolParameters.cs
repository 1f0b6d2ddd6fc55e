namespace PositionAnalyzer.DataStruct
{
    /// <summary>
    /// Parameters for one symbol query.
    /// </summary>
    public class QuerySymbolParameters
    {
        /// <summary>
        /// 合约
        /// </summary>
        public string Symbol { get; set; } = string.Empty;

        /// <summary>
        /// Vol Shock
        /// </summary>
        public int VolShock { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// 是否是sims
        /// </summary>
        public bool IsSims { get; set; }
    }
}
