/*
 * One position entry: key, symbol, net, long and short quantities, and an IsSim flag.
 */
namespace PositionAnalyzer.DataStruct
{
    class PositionCache
    {
        public string Key { get; set; }

        public string Symbol { get; set; }

        public int Quantity { get; set; }
        public int LongQuantity { get; set; }
        public int ShortQuantity { get; set; }
        public bool IsSim { get; set; }
    }
}
