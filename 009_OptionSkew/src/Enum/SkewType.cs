namespace OptionSkew.Enum
{
    /// <summary>
    /// The X axis. StrikePrice (All: every strike of a month, no strike to pick): one line per
    /// expiry month against strike. OTM_ATM: one line per strike against days to expiry, where
    /// Both takes the out-of-the-money side of each strike.
    /// </summary>
    public enum SkewType
    {
        StrikePrice = 0,
        All = StrikePrice,
        OTM_ATM = 1
    }
}
