using System.Collections.Generic;
using TCTradeWrapperAPILib;

namespace TCoreAPI
{
    /// <summary>
    /// What Util asks the trading server through the shared client objects (APIManage).
    /// </summary>
    public static partial class Util
    {
        // The fields an InstrumentInfo is made of; GetSingleInstrumentInfo asks for any other.
        static Dictionary<string, string> QueryInstrumentFields(string symbol, IEnumerable<string> keys)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            var quoteAPI = APIManage.GetQuoteAPI();
            foreach (string key in keys)
            {
                string value = quoteAPI.GetInstrumentInfo(symbol, key);
                if (!string.IsNullOrEmpty(value))
                {
                    fields[key] = value;
                }
            }
            return fields;
        }

        /// <summary>Name of a symbol as the quote server gives it; "" when it has none.</summary>
        public static string GetSymbolName(string symbol)
        {
            return string.IsNullOrEmpty(symbol) ? "" : APIManage.GetQuoteAPI().GetSymbolName(symbol) ?? "";
        }

        /// <summary>Last trading day of a symbol, "yyyyMMdd"; "" when the server has none.</summary>
        public static string GetExpirationDate(string symbol)
        {
            return string.IsNullOrEmpty(symbol) ? "" : APIManage.GetQuoteAPI().GetExpirationDate(symbol) ?? "";
        }

        /// <summary>
        /// Exchange rate of a currency pair written "FROM/TO" (e.g. "USD/CNY"), as text; "" when
        /// the server has none.
        /// </summary>
        public static string GetCurrencyExchangeRate(string currencyPair)
        {
            return APIManage.GetQuoteAPI().GetCurrencyExchangeRate(currencyPair) ?? "";
        }

        /// <summary>
        /// Symbol search through the shared quote client (see Quote.SymbolLookup).
        /// </summary>
        public static List<string> SymbolLookup(int lookupType, string param)
        {
            return Quote.SymbolLookup(APIManage.GetQuoteAPI(), lookupType, param);
        }

        /// <summary>
        /// Name of a broker from the trade server's accounts; the ID itself when no account of
        /// that broker is known.
        /// </summary>
        public static string GetBrokerName(string brokerID)
        {
            CTCTradeAPIEx tradeAPI = APIManage.GetTradeAPI();
            for (int i = 0; ; i++)
            {
                ADIAccount account = new ADIAccount();
                if (tradeAPI.GetAccountData(1, i, "", account) != 1)
                {
                    return brokerID;
                }
                if (account.BrokerID == brokerID && !string.IsNullOrEmpty(account.BrokerName))
                {
                    return account.BrokerName;
                }
            }
        }
    }
}
