using System.Collections.Generic;

namespace TCoreAPI
{
    public static partial class Util
    {
        static Dictionary<string, string> QueryInstrumentFields(string symbol)
        {
            return null;
        }

        public static string GetSymbolName(string symbol)
        {
            return "";
        }
    }
}
