using System;
using System.Threading;
using I4Framework;
using TCQuoteWrapperAPILib;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The pages' own links to the trading core's clients: the handlers each page holds for a
    /// client's events are hooked once (MainContent.ConnectClients calls the hooks when the core
    /// is reached), and the connect and query steps the pages start.
    /// </summary>
    public partial class TradeAccount
    {
        private bool clientsHooked = false;

        public void HookClients()
        {
            if (clientsHooked)
            {
                return;
            }
            clientsHooked = true;
            MainContent.TradeAccountAPI.OnAccountUpdate += TradeAccountAPI_OnAccountUpdate;
            MainContent.TradeAccountAPI.OnGroupAccountUpdate += TradeAccountAPI_OnGroupAccountUpdate;
            MainContent.TradeAccountAPI.OnCommandMsg += TradeAccountAPI_OnCommandMsg;
            MainContent.TradeAccountAPI.OnTradeStatus += TradeAccountAPI_OnTradeStatus;
        }
    }

    public partial class TradeAccountGroup
    {
        private bool clientsHooked = false;

        public void HookClients()
        {
            if (!clientsHooked)
            {
                clientsHooked = true;
                MainContent.TradeAccountAPI.OnCommandMsg += TradeAccountAPI_OnCommandMsg;
            }
        }
    }

    public partial class QuoteAccountEX
    {
        private static bool quoteAccountHooked = false;
        private static bool quoteAdvHooked = false;

        /// <summary>Starts the quote account agent (its state comes back through quoteAcc_OnCommandMsg).</summary>
        private void quoteAccountAPIConnect()
        {
            try
            {
                if (!quoteAccountHooked)
                {
                    quoteAccountHooked = true;
                    MainContent.QuoteAccountAPI.OnCommandMsg += quoteAcc_OnCommandMsg;
                    MainContent.QuoteAccountAPI.OnQuoteStatus += quoteAcc_OnQuoteStatus;
                }
                MainContent.QuoteAccountAPI.StartAP("APPManagerPipe_" + MainContent.port, "QuoteAccountAPI_" + MainContent.port);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Connects the Greeks client (its state comes back through quoteAdv_OnCommandMsg).</summary>
        private void quoteAdvAPIConnect()
        {
            try
            {
                if (!quoteAdvHooked)
                {
                    quoteAdvHooked = true;
                    MainContent.QuoteAdvAPI.OnCommandMsg += quoteAdv_OnCommandMsg;
                }
                MainContent.QuoteAdvAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), MainContent.TCSystemName);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    public partial class QuoteAccount
    {
        private static bool quoteAccountHooked = false;

        /// <summary>The legacy quote page listens to the quote account client once it is first shown.</summary>
        private void QuoteAccount_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && !quoteAccountHooked)
            {
                quoteAccountHooked = true;
                MainContent.QuoteAccountAPI.OnCommandMsg += quoteAcc_OnCommandMsg;
                MainContent.QuoteAccountAPI.OnQuoteStatus += quoteAcc_OnQuoteStatus;
            }
        }
    }

    public partial class Setting
    {
        private static bool tradeAdvHooked = false;

        public static void HookTradeAdvAPI()
        {
            if (!tradeAdvHooked)
            {
                tradeAdvHooked = true;
                MainContent.TradeAdvAPI.OnCommandMsg += TradeAdvAPI_OnCommandMsg;
                MainContent.TradeAdvAPI.OnQuoteAlertUpdate += TradeAdvAPI_OnQuoteAlertUpdate;
            }
        }
    }

    public partial class RiskSetting
    {
        private bool userConfigHooked = false;

        /// <summary>Asks the quote client for this page's saved settings (both parts, 1 and 2) once its user data is ready.</summary>
        private void DoQueryUserConfig()
        {
            try
            {
                if (!userConfigHooked)
                {
                    userConfigHooked = true;
                    MainContent.QuoteAPI.OnUserConfigUpdate += QuoteAPI_OnUserConfigUpdate;
                }
                if (!queryUserConfig_ready)
                {
                    return;
                }
                MainContent.QuoteAPI.QueryUserConfig(queryName, 1);
                MainContent.QuoteAPI.QueryUserConfig(queryName, 2);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    public partial class PositionTransfer
    {
        private bool tradeHooked = false;

        /// <summary>Listens to the trade client's extended-order reports, which carry the saved rollover settings.</summary>
        private void queryExtendSettingData()
        {
            if (!tradeHooked)
            {
                tradeHooked = true;
                MainContent.TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
                MainContent.TradeAPI.OnExtendReport += TradeAPI_OnExtendReport;
            }
        }
    }

    public partial class RiskSettingProductSelectWindow
    {
        /// <summary>Creates the windows' shared quote client, hooks this window's handlers and connects it.</summary>
        private void kq()
        {
            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), MainContent.TCSystemName, "", 0);
        }
    }

    public partial class GreeksSettingWindow2
    {
        /// <summary>Creates the windows' shared quote client, hooks this window's handlers and connects it.</summary>
        private void InitQuoteAPI()
        {
            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), MainContent.TCSystemName, "", 0);
        }
    }
}

namespace APPManager
{
    public partial class InvestGroupModifyWindow
    {
        /// <summary>Creates the windows' shared quote client, hooks this window's handlers and connects it.</summary>
        private void gz()
        {
            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), MainContent.TCSystemName, "", 0);
        }
    }
}
