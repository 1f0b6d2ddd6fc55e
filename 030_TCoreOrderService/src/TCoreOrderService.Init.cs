using TCTradeWrapperAPILib;
using TCTradeAdvAPILib;

namespace TCoreOrderService
{
    public partial class TCoreOrderService
    {
        /// <summary>
        /// Sets up the work-set and store queues, creates the trade clients and hooks this service
        /// to their events; the clients are connected once the framework sends I4_SystemReady
        /// (OnFrameworkMessageEx).
        /// </summary>
        private void Init()
        {
            FeedReportReset(_serviceGUID);
            _tradeApi = new CTCTradeAPIEx();
            _tradeApi.OnCommandMsg += TradeAPI_OnCommandMsg;
            _tradeApi.OnExecutionReport += TradeAPI_OnExecutionReport;
            _tradeApi.OnFilledReport += TradeAPI_OnFilledReport;
            _tradeApi.OnReportReset += TradeAPI_OnReportReset;
            _tradeApi.OnAccountUpdate += TradeAPI_OnAccountUpdate;
            _tradeApi.OnExtendReport += TradeApi_OnExtendReport;
            _tradeApi.OnSetTopic += TradeApi_OnSetTopic;
            _tradeApi.OnUserAppConfig += TradeAPI_OnUserAppConfig;
            _tradeApi.OnPositionTracker += TradeApi_OnPositionTracker;
            _tradeAdvAPI = new TradeAdvAPI();
            _tradeAdvAPI.OnCommandMsg += TradeAdvAPI_OnCommandMsg;
            _tradeAdvAPI.OnSimPositionUpdate += TradeAdvAPI_OnSimPositionUpdate;
            I4Framework.Func.RegisterMessage(this, "I4_SystemReady");
        }
    }
}
