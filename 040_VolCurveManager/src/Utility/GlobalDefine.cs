/*
 * Holds one shared read-only decimal constant for the module.
 */
namespace VolCurveManager.Utility
{
    static class GlobalDefine
    {
        public static readonly decimal TCORE_PRICE = 10000000000M;
    }
}
