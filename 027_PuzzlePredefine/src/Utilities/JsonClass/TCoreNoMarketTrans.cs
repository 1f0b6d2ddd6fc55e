/*
 * JSON data holder for three integer market settings: order type, time in force, tick.
 */
namespace Puzzle.Predefine.Utilities.JsonClass
{
    public class TCoreNoMarketTrans
    {
        public int MarketOrderType { get; set; }
        public int MarketTimeInForce { get; set; }
        public int MarketTick { get; set; }
    }
}
