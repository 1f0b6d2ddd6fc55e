/*
 * Carries one push of user-defined figures for a symbol. It holds four numbered series of ten,
 * GVX, HV, Price and RTHV, and each entry is a raw long plus its XxxString display text. The
 * object is built with Symbol and TargetSymbol and has no logic. Every series field is left for
 * the caller to assign, so until written a long reads 0 and a string reads null.
 */
namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// A user-defined quote (volatility figures, prices) for a symbol subscribed with SubUserDefine.
    /// </summary>
    public class UserDefineData
    {
        /// <summary>
        /// Both keys are get-only, so Symbol and TargetSymbol are fixed for the object's life. A
        /// different pair of symbols needs a new UserDefineData.
        /// </summary>
        public UserDefineData(string symbol, string targetSymbol)
        {
            Symbol = symbol;
            TargetSymbol = targetSymbol;
        }

        public string Symbol { get; }
        public string TargetSymbol { get; }
        /// <summary>
        /// Each series is declared in ordinal string order: entry 10 and its string follow entry 1,
        /// and entry 1's string comes after entry 10's. Keep that layout, and add both the long and
        /// the string when extending a series.
        /// </summary>
        public long GVX1 { get; set; }
        public long GVX10 { get; set; }
        public string GVX10String { get; set; }
        public string GVX1String { get; set; }
        public long GVX2 { get; set; }
        public string GVX2String { get; set; }
        public long GVX3 { get; set; }
        public string GVX3String { get; set; }
        public long GVX4 { get; set; }
        public string GVX4String { get; set; }
        public long GVX5 { get; set; }
        public string GVX5String { get; set; }
        public long GVX6 { get; set; }
        public string GVX6String { get; set; }
        public long GVX7 { get; set; }
        public string GVX7String { get; set; }
        public long GVX8 { get; set; }
        public string GVX8String { get; set; }
        public long GVX9 { get; set; }
        public string GVX9String { get; set; }
        /// <summary>
        /// HV, Price and RTHV repeat the GVX layout exactly, so code that maps numbered entries by
        /// suffix can treat all four series the same way.
        /// </summary>
        public long HV1 { get; set; }
        public long HV10 { get; set; }
        public string HV10String { get; set; }
        public string HV1String { get; set; }
        public long HV2 { get; set; }
        public string HV2String { get; set; }
        public long HV3 { get; set; }
        public string HV3String { get; set; }
        public long HV4 { get; set; }
        public string HV4String { get; set; }
        public long HV5 { get; set; }
        public string HV5String { get; set; }
        public long HV6 { get; set; }
        public string HV6String { get; set; }
        public long HV7 { get; set; }
        public string HV7String { get; set; }
        public long HV8 { get; set; }
        public string HV8String { get; set; }
        public long HV9 { get; set; }
        public string HV9String { get; set; }
        /// <summary>
        /// Price1 to Price10 hold raw prices with no scale stored in this class, so the
        /// PriceNString properties are the only display-ready form.
        /// </summary>
        public long Price1 { get; set; }
        public long Price10 { get; set; }
        public string Price10String { get; set; }
        public string Price1String { get; set; }
        public long Price2 { get; set; }
        public string Price2String { get; set; }
        public long Price3 { get; set; }
        public string Price3String { get; set; }
        public long Price4 { get; set; }
        public string Price4String { get; set; }
        public long Price5 { get; set; }
        public string Price5String { get; set; }
        public long Price6 { get; set; }
        public string Price6String { get; set; }
        public long Price7 { get; set; }
        public string Price7String { get; set; }
        public long Price8 { get; set; }
        public string Price8String { get; set; }
        public long Price9 { get; set; }
        public string Price9String { get; set; }
        public long RTHV1 { get; set; }
        public long RTHV10 { get; set; }
        public string RTHV10String { get; set; }
        public string RTHV1String { get; set; }
        public long RTHV2 { get; set; }
        public string RTHV2String { get; set; }
        public long RTHV3 { get; set; }
        public string RTHV3String { get; set; }
        public long RTHV4 { get; set; }
        public string RTHV4String { get; set; }
        public long RTHV5 { get; set; }
        public string RTHV5String { get; set; }
        public long RTHV6 { get; set; }
        public string RTHV6String { get; set; }
        public long RTHV7 { get; set; }
        public string RTHV7String { get; set; }
        public long RTHV8 { get; set; }
        public string RTHV8String { get; set; }
        public long RTHV9 { get; set; }
        public string RTHV9String { get; set; }
    }
}
