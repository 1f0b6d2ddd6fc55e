namespace NorbeNor
{
    /// <summary>
    /// defines the request string, it is used in the OMQRequest class as the Request Name
    /// </summary>
    public static class OMQRequestString
    {
        /// <summary>
        /// These are mutable static fields, so any code can reassign a request name for the whole
        /// process.
        /// </summary>
        public static string Login = "LOGIN";
        
        public static string Logout = "LOGOUT";
        
        public static string Accounts = "ACCOUNTS";

        public static string QueryAllInstrument = "QUERYALLINSTRUMENT";

        public static string QueryInstrumentInfo = "QUERYINSTRUMENTINFO";

        /// <summary>
        /// The field name is spelled as it stands; the wire value sent is the text on the right.
        /// </summary>
        public static string ResotreReport = "RESTOREREPORT";

        public static string NewOrder = "NEWORDER";

        public static string ReplaceOrder = "REPLACEORDER";

        public static string CancelOrder = "CANCELORDER";

        public static string Margins = "MARGINS";

        public static string Positions = "POSITIONS";

        /// <summary>
        /// Every value is upper case and is compared by the service as sent.
        /// </summary>
        public static string SubQuote = "SUBQUOTE";

    }
}
