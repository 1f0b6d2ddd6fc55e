namespace TCoreAPI
{
    /// <summary>
    /// Order report helpers.
    /// </summary>
    public static class Trade
    {
        /// <summary>
        /// Text of a report's exec type (the state of the order), from the resources under
        /// "TCoreAPI.ExecType.k&lt;code&gt;"; the code itself when there is none.
        /// </summary>
        public static string GetExecTypeText(int execType)
        {
            return Util.Text("ExecType", execType.ToString(), execType.ToString());
        }
    }
}
