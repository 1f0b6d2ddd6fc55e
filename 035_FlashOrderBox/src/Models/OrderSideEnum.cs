namespace FlashOrderBox.Models
{
    /// <summary>
    /// Background of a ladder row's order cells: rows holding buy, sell or pending OCO orders, and
    /// rows without orders at or away from the last trade. The values are ForegroundConverter's
    /// codes.
    /// </summary>
    public enum OrderSideEnum
    {
        None = 0,
        BuyEqualToTradingPrice = 5,
        BuyNotEqualToTradingPrice = 42,
        OCO = 79,
        Buy = 80,
        Sell = 81
    }
}
