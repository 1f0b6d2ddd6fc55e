/*
 * Central table of fixed names shared across the application: the app name, dock manager and
 * region names, the actor system name, background and dedicated service names, shared cache keys,
 * default service names, composite key format strings and "undefined" sentinel values. Most are
 * static get-only properties returning a literal, so callers cannot reassign them.
 */
using Puzzle.Predefine.Interfaces;

namespace Puzzle.Predefine.Constants
{
#pragma warning disable 1591

    public class PuzzleConstant
    {
        /// <summary>
        /// Being const, this value is compiled into each referencing assembly, unlike the
        /// properties below.
        /// </summary>
        public const string AppName = "Master2";

        public static string DockManagerName { get { return "PUZZLE_DOCKMGR"; } }
        public static string MainRegionName { get { return "PUZZLE_MAINREGION"; } }

        public static string AkkaActorSystemName { get { return "PuzzleActorSystem"; } }

        public static string BGSerivce_Timer500MS { get { return "BackGroundServiceTimer500Milliseconds"; } }
        public static string BGService_QuoteSrc { get { return "BackGroundService_QuoteSrc"; } }
        public static string BGService_MktStatusWkr { get { return "BackGroundService_MarketStatusWorker"; } }

        public static string DEService_GreeksWorkSet { get { return "DedicateSeviceNameGreeksWorkSet"; } }
        public static string DEService_GreeksStore { get { return "DedicateSeviceNameGreeksStore"; } }
        public static string DEService_QuoteWorkSet { get { return "DedicateSeviceName_QuoteWorkSet"; } }
        public static string DEService_QuoteStore { get { return "DedicateSeviceName_QuoteStore"; } }

        public static string DedicateServiceShareCache_Keys { get { return "DedicateServiceShareCache_Keys"; } }
        public static string DedicateServiceCache_IsDirty { get { return "DedicateServiceCache_IsDirty"; } }
        public static string DedicateServiceCache_Keep { get { return "DedicateServiceCache_Keep"; } }
        public static string HeirarchyServiceShareCache_Keys { get { return "HeirarchyServiceShareCache_Keys"; } }
        public static string HeirarchyServiceCache_IsDirty { get { return "HeirarchyServiceCache_IsDirty"; } }
        public static string HeirarchyServiceCache_Keep { get { return "HeirarchyServiceCache_Keep"; } }



        /// <summary>
        /// The surrounding markers are part of the value, so comparisons need the full string.
        /// </summary>
        public static string OrderServiceName_Default { get { return "@#$OrderServiceName_Default$#@"; } }
        public static string QuoteServiceName_Default { get { return "@#$QuoteServiceName_Default$#@"; } }

        /// <summary>
        /// Formatting with three empty arguments yields "()-", which is exactly EmptyAccountKey;
        /// ChannelKeyFormat and PositionKeyFormat join four and six values with dashes.
        /// </summary>
        public static string AccountKeyFormat { get { return "({0}){1}-{2}"; } }  
        public static string ChannelKeyFormat { get { return "{0}-{1}-{2}-{3}"; } }
        public static string PositionKeyFormat { get { return "{0}-{1}-{2}-{3}-{4}-{5}"; } }

        public static string EmptyAccountKey = "()-";
        public static string EmptyAccountKey_dash = "-";

        /// <summary>
        /// Sentinels for missing values: each numeric one is its type's minimum, so real data must
        /// not use that minimum.
        /// </summary>
        public static string StringUndefined = string.Empty;
        public static double DoubleUndefined = double.MinValue;
        public static int IntegerUndefined = int.MinValue;
        public static long LongUndefined = long.MinValue;
    }

#pragma warning restore 1591
}
