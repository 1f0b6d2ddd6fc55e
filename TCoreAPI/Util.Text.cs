using I4Framework;

namespace TCoreAPI
{
    /// <summary>
    /// Texts shown for the server's codes. Each is looked up in the client's resources under
    /// "TCoreAPI.&lt;kind&gt;.k&lt;code&gt;", as the spread names are ("TCoreAPI.SpreadType.k&lt;code&gt;"),
    /// with a plain default when the resources have none.
    /// </summary>
    public static partial class Util
    {
        static readonly string[] orderTypeNames =
        {
            "", "MKT", "LMT", "STP", "STPLMT", "TSTP", "TSTPLMT", "MIT", "LIT", "TLMT",
            "HIT", "JOIN", "DTS", "DTSL", "BE", "MID"
        };

        static readonly string[] timeInForceNames = { "", "ROD", "IOC", "FOK", "GTC", "GTD", "OPG", "", "TFXQ" };

        /// <summary>Text of an order type code (1 market, 2 limit, 3 stop, ...).</summary>
        public static string GetOrderTypeText(int orderType)
        {
            string name = orderType >= 0 && orderType < orderTypeNames.Length ? orderTypeNames[orderType] : orderType.ToString();
            return Text("OrderType", orderType.ToString(), name);
        }

        /// <summary>Text of a time-in-force code (1 ROD, 2 IOC, 3 FOK, ...); "" for none.</summary>
        public static string GetTimeInForceText(int timeInForce)
        {
            string name = timeInForce >= 0 && timeInForce < timeInForceNames.Length ? timeInForceNames[timeInForce] : timeInForce.ToString();
            return Text("TimeInForce", timeInForce.ToString(), name);
        }

        /// <summary>
        /// Text of an error code of an order report or order call; "" when the resources hold no
        /// text for it (callers then show their own).
        /// </summary>
        public static string GetErrorCodeString(string errorCode)
        {
            return Text("ErrorCode", errorCode, "");
        }

        /// <summary>
        /// Why a new order call was refused (its negative return value).
        /// </summary>
        public static string GetNewOrderErrorMsg(int errorCode)
        {
            string text = GetErrorCodeString(errorCode.ToString());
            return text != "" ? text : "Order not sent (" + errorCode + ")";
        }

        /// <summary>
        /// Message of an order report: the text of a negative error code (except -777, which
        /// carries its reason in the text) as "text(code)"; otherwise the reason the server put
        /// in brackets in the exec type text ("Rejected [no margin]" gives "no margin"), or the
        /// whole text when it has none.
        /// </summary>
        public static string ExecTypeTextToErrorMessage(string execTypeText, int errorCode)
        {
            if (errorCode < 0 && errorCode != -777)
            {
                string text = GetErrorCodeString(errorCode.ToString());
                if (text != "")
                {
                    return text + "(" + errorCode + ")";
                }
            }
            string message = (execTypeText ?? "").Trim();
            int open = message.IndexOf('[');
            if (open >= 0)
            {
                message = message.Substring(open + 1);
                int next = message.IndexOf('[');
                if (next >= 0)
                {
                    message = message.Substring(0, next);
                }
                message = message.Trim().TrimEnd(']');
            }
            return message;
        }

        /// <summary>
        /// The client keeps its service key encrypted and has no decoder: this gives "", and
        /// callers then use the key as stored.
        /// </summary>
        public static string RSADecrypt(string encrypted)
        {
            return "";
        }

        internal static string Text(string kind, string code, string defaultText)
        {
            return (Func.GetResource("TCoreAPI." + kind + ".k" + code, defaultText) ?? defaultText).ToString();
        }
    }
}
