namespace VolCurveManager.Enum
{
    /// <summary>The rows of an expiry's table: the fitted curve, the settlement curve and the user's own.</summary>
    public enum FitType
    {
        None,
        Autofit,
        Settlement,
        User
    }
}
