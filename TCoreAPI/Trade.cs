namespace TCoreAPI
{
    /// <summary>
    /// Order report helpers.
    /// </summary>
    public static class Trade
    {
        /// <summary>
        /// Connects a trade client to the trading core of the global settings, as Quote.Connect
        /// does a quote client (connectType 0 inside the trading core, 1 through the API). Gives
        /// the client's answer.
        /// </summary>
        public static int Connect(TCTradeWrapperAPILib.CTCTradeAPIEx tradeAPI, int connectType)
        {
            return tradeAPI.Connect(Quote.HostAddress(), Quote.SystemName(), Quote.ServiceKey(), connectType);
        }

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
