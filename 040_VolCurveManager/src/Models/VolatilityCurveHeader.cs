using System.Windows.Media;
using VolCurveManager.Enum;

namespace VolCurveManager.Models
{
    /// <summary>
    /// An expiry's header row: the figures shown as text ("-" for none) and the row's state. Also
    /// the saved user curve (Price to ATVPercent, which GlobalFunction.CopyCurveData copies by
    /// property name).
    /// </summary>
    public class VolatilityCurveHeader
    {
        public string Expiry { get; set; }
        public string Price { get; set; }
        public string PriceChanged { get; set; }
        public string QuoteChanged { get; set; }
        public string IV { get; set; }
        public string IVChanged { get; set; }
        public string PSkw { get; set; }
        public string CSkw { get; set; }
        public string Spd { get; set; }
        public string SpdPercent { get; set; }
        public string Days { get; set; }
        public string ATV { get; set; }
        public string ATVPercent { get; set; }
        public SolidColorBrush ExpiryColor { get; set; }
        public FitType FitType { get; set; }
        public ChangedType IVChangedType { get; set; }
        public ChangedType PriceChangedType { get; set; }
        public ChangedType QuoteChangedType { get; set; }
        public bool SaveIsEnabled { get; set; }
        public bool DeleteIsEnabled { get; set; }
        public bool IsExpand { get; set; }
        public bool IsLock { get; set; }
        public bool IsSelected { get; set; }
        public bool IsHot { get; set; }
        public bool IsShowMonth { get; set; }
        public bool IsShowMonthEnable { get; set; }
    }
}
