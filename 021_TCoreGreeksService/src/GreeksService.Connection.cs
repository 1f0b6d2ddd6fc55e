using I4Framework;
using System;

namespace TCoreGreeksService
{
    internal partial class GreeksService
    {
        /// <summary>
        /// Creates the shared quote clients once (the advanced one through GetQuoteAdvAPI), hooks
        /// this instance's handlers to them, and registers for I4_SystemReady, on which
        /// OnFrameworkMessageEx connects them.
        /// </summary>
        private void Connection()
        {
            lock (loadapi)
            {
                if (GS_quoteAdvAPI == null)
                {
                    GS_quoteAdvAPI = GetQuoteAdvAPI();
                }
                if (GS_quoteAPIEx == null)
                {
                    GS_quoteAPIEx = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                }
            }
            GS_quoteAdvAPI.OnCommandMsg += QuoteAdvAPI_OnCommandMsg;
            GS_quoteAPIEx.OnQuoteData += QuoteAPIEx_OnQuoteData;
            GS_quoteAPIEx.OnCommandMsg += QuoteAPIEx_OnCommandMsg;
            Func.RegisterMessage(this, "I4_SystemReady");
        }

        /// <summary>
        /// Unhooks this instance from the shared quote clients and the framework's messages; the
        /// clients stay for the other instances.
        /// </summary>
        public void Dispose()
        {
            Func.UnRegisterAllMessage(this);
            if (GS_quoteAdvAPI != null)
            {
                GS_quoteAdvAPI.OnCommandMsg -= QuoteAdvAPI_OnCommandMsg;
            }
            if (GS_quoteAPIEx != null)
            {
                GS_quoteAPIEx.OnQuoteData -= QuoteAPIEx_OnQuoteData;
                GS_quoteAPIEx.OnCommandMsg -= QuoteAPIEx_OnCommandMsg;
            }
        }
    }
}
