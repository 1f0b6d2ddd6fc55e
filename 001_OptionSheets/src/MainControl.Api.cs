using System;
using System.Windows.Controls;
using I4Framework;

namespace OptionSheets
{
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// The underlying's last quote, that UpdateAtm2 shades the strike rows by (UpdateAtm2 is
        /// called by nothing yet, so nothing sets it).
        /// </summary>
        QuoteData quote = new QuoteData();

        /// <summary>
        /// Runs on its own thread from MainControl_Loaded: takes the process's shared quote and
        /// trade clients (TCoreAPI.APIManage connects them on the first request), subscribes the
        /// sheet's handlers, then starts the sheet. The server reports its product classes once,
        /// when it connects, which may be before the handlers are on; so the classes are loaded
        /// here, and QuoteAPI_OnSymbolClassificationsUpdate ignores every call after the first.
        /// </summary>
        private void AWXThread()
        {
            try
            {
                QuoteAPI = TCoreAPI.APIManage.GetQuoteAPI();
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;

                TradeAPI = TCoreAPI.APIManage.GetTradeAPI();
                TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                TradeAPI.OnExecutionReport += TradeAPI_OnExecutionReport;
                TradeAPI.OnReportReset += TradeAPI_OnReportReset;
                TradeAPI.OnInstrumentInfoUpdate += TradeAPI_OnInstrumentInfoUpdate;

                QuoteAPI_OnSymbolClassificationsUpdate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
