/*
 * Plain data holder for one row under an expiry's header: the fit type, a quote-change state,
 * every figure stored as a string rather than a number, and a show flag. It has no logic of its
 * own.
 */
using VolCurveManager.Enum;

namespace VolCurveManager.Models
{
    /// <summary>One row (Autofit, Settlement or User) under an expiry's header; figures as text.</summary>
    public class VolatilityCurveData
    {
        public FitType FitType { get; set; }
        public ChangedType QuoteChangedType { get; set; }
        public string Price { get; set; }
        public string IV { get; set; }
        public string PSkw { get; set; }
        public string CSkw { get; set; }
        public string Spd { get; set; }
        public string SpdPercent { get; set; }
        public string Days { get; set; }
        public string QuoteChanged { get; set; }
        public string ATV { get; set; }
        public string ATVPercent { get; set; }
        public bool IsShow { get; set; }
    }
}
