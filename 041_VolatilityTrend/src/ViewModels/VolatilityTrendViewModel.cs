using Puzzle.Predefine.Domains;

namespace VolatilityTrend.ViewModels
{
    /// <summary>
    /// What the volatility trend window shows: the option class whose months it charts.
    /// MainControl saves its thresholds under this class's exchange and class codes.
    /// </summary>
    public class VolatilityTrendViewModel
    {
        public ClassTypeInfo ClassTypeInfo { get; set; }
    }
}
