namespace VolCurveManager.Models
{
    /// <summary>The toolbar's state: split-adjusted strikes shown, and whether the class has any.</summary>
    public class VCMToolbar
    {
        public bool IsDisplayStockSplit { get; set; }
        public bool IsVisibleStockSplitControl { get; set; }
    }
}
