namespace APPManager
{
    /// <summary>Why MainContent.ProcessRunning checks an app's processes (its actionType: 1 start, 2 stop).</summary>
    public enum AlertMode
    {
        Update = 2,
    }

    /// <summary>The kinds of RiskSettingProductSelectWindow (its showType).</summary>
    public static class AccountWin_Type
    {
        public const int ChasingSetting = 3;
    }

    /// <summary>The command-message kinds of the quote client.</summary>
    public enum CmdMsgType
    {
        COMMAND_TYPE_NETWORK_CONNECT_STATUS = 2,
    }

    /// <summary>The connection states a network-status message reports.</summary>
    public enum ConnectStatus
    {
        CONNECT_STATUS_DISCONNECTED = 0,
        CONNECT_STATUS_CONNECTED = 1,
    }

    /// <summary>The view model of the web-page window (it binds nothing).</summary>
    public class MainViewModel
    {
    }
}
