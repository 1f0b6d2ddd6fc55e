namespace VolatilityTrend.DataStruct
{
    /// <summary>
    /// The last volatility quote of a symbol, as the feed sends it (8 implied decimals).
    /// </summary>
    public class GreeksInfo
    {
        public long PreImpVol;
        public long Volatility;
    }
}
