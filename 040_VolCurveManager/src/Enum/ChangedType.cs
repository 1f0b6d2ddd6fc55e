namespace VolCurveManager.Enum
{
    /// <summary>
    /// Direction of a value's last change; the values are TCoreAPI's colour codes
    /// (Util.GetPriceChangeStringAndColor: 0 no change, 1 up, 2 down).
    /// </summary>
    public enum ChangedType
    {
        Par = 0,
        Up = 1,
        Down = 2
    }
}
