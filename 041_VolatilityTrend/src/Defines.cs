/*
 * Holds Volatility_Factor, a shared decimal constant equal to 100,000,000.
 */
namespace VolatilityTrend
{
    public sealed class Defines
    {
        public const decimal Volatility_Factor = 100000000;
    }
}
