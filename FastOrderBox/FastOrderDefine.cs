namespace FastOrderBox
{
    /// <summary>Codes the callers of the fast order box pass it (the option sheets, 001).</summary>
    public static class FastOrderDefine
    {
        /// <summary>Side of an order box: 1 buy, 2 sell, as the server numbers them.</summary>
        public enum side
        {
            BUY = 1,
            SELL = 2
        }
    }
}
