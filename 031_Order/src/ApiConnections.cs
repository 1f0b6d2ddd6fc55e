using System;
using I4Framework;

namespace Order
{
    // The calls that open the trade and quote connections of the order manager's controls and
    // windows, after ClosePositionWindow: each takes its client from TCoreAPI.APIManage and hooks
    // its handlers. They run on the threads (or dispatcher calls) their callers start.

    public partial class ToggleButtons
    {
        /// <summary>
        /// Takes the trade client shared by the whole order manager (TradeAPI) and hooks the
        /// handlers that feed accounts, orders, positions and queries into the lists.
        /// </summary>
        private void ConnectTradeAPI()
        {
            try
            {
                TradeAPI = TCoreAPI.APIManage.GetTradeAPI();
                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                TradeAPI.OnExecutionReport += TradeAPI_OnExecutionReport;
                TradeAPI.OnExecTCReport += TradeAPI_OnExecTCReport;
                TradeAPI.OnReportReset += TradeAPI_OnReportReset;
                TradeAPI.OnGeneralQueryReturn += TradeAPI_OnGeneralQueryReturn;
                TradeAPI.OnSetTopic += TradeAPI_OnSetTopic;
                TradeAPI.OnInstrumentInfoUpdate += TradeAPI_OnInstrumentInfoUpdate;
                // The settings topics TradeAPI_OnSetTopic takes; the launcher's general settings
                // publish them when the user changes them.
                TradeAPI.TopicSub("App_AvgPriceShowDigitLength");
                TradeAPI.TopicSub("App_MarginIsInteger");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    public partial class UserControl4
    {
        /// <summary>
        /// Takes the quote client of the position list and hooks its quote handlers.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            try
            {
                QuoteAPI = TCoreAPI.APIManage.GetQuoteAPI();
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    public partial class UserControl4_1
    {
        /// <summary>
        /// Takes the quote client of the position list and hooks its quote handlers.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            try
            {
                QuoteAPI = TCoreAPI.APIManage.GetQuoteAPI();
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    public partial class UserControl5
    {
        /// <summary>
        /// Takes the quote client of the strategy position list and hooks its quote handlers.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            try
            {
                QuoteAPI = TCoreAPI.APIManage.GetQuoteAPI();
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    public partial class ExerciseWindow
    {
        /// <summary>
        /// Takes the quote client of the exercise windows and hooks its quote handlers.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            try
            {
                QuoteAPI = TCoreAPI.APIManage.GetQuoteAPI();
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    public partial class EditOrderWindow
    {
        /// <summary>
        /// Takes this window's quote client and hooks its handlers; the limit prices come once the
        /// symbols are subscribed. The shared client is connected before it is handed out, so its
        /// connect message has gone by: the symbols are subscribed here, and again on a reconnect.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            try
            {
                QuoteAPI = TCoreAPI.APIManage.GetQuoteAPI();
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                SubSymbol();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
