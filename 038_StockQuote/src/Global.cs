using System.Collections.Generic;

namespace StockQuote
{
    internal static class Global
    {
        /// <summary>The value saved under the key, or the default when the key is absent.</summary>
        public static string GetSafeMapData(Dictionary<string, string> map, string key, string defaultValue)
        {
            return map.TryGetValue(key, out string value) ? value : defaultValue;
        }
    }
}
