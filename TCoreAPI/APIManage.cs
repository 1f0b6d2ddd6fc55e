using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;

namespace TCoreAPI
{
    /// <summary>
    /// The process's shared quote and trade client objects. The first request creates the object
    /// and connects it to the trading core named by the global settings TCHostAddress and
    /// TCSystemName (see Quote.Connect); every later request gets the same object.
    /// </summary>
    public static class APIManage
    {
        static readonly object sync = new object();
        static TCQuoteAPIEx quoteAPI;
        static CTCTradeAPIEx tradeAPI;

        public static TCQuoteAPIEx GetQuoteAPI()
        {
            lock (sync)
            {
                if (quoteAPI == null)
                {
                    quoteAPI = new TCQuoteAPIEx();
                    // Instrument information the server changed is asked for again.
                    quoteAPI.OnInstrumentInfoUpdate += Util.ClearInstrumentFields;
                    // A changed symbol list tells the apps, which fill the product names they lack.
                    quoteAPI.OnSymbolLookupUpdate += () => I4Framework.Func.SendMessage(quoteAPI, I4Framework.Define.MessageType.DEFAULT, null, "TCoreAPI_OnSymbolLookupUpdate");
                    Quote.Connect(quoteAPI, 0);
                }
                return quoteAPI;
            }
        }

        public static CTCTradeAPIEx GetTradeAPI()
        {
            lock (sync)
            {
                if (tradeAPI == null)
                {
                    tradeAPI = new CTCTradeAPIEx();
                    tradeAPI.Connect(Quote.HostAddress(), Quote.SystemName(), Quote.ServiceKey(), 0);
                }
                return tradeAPI;
            }
        }
    }
}
