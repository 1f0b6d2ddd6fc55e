// Stands in for the trading server's client library TCTradeWrapperAPILib (a COM library not served here):
// written from this program's callers; it connects nowhere.
namespace TCTradeWrapperAPILib
{
    public enum ADIAPI_Error
    {
        ADIAPI_NO_ERROR = 0,
        ADIAPI_GW_PIPE_DISCONNECT = -2,
    }

    /// <summary>dataType codes of OnAccountUpdate and GetAccountData.</summary>
    public enum ADI_ACCOUNT_DATA_TYPE
    {
        ACCOUNT_DATA_TYPE_ACCOUNT = 1,
        ACCOUNT_DATA_TYPE_MARGIN = 5,
        ACCOUNT_DATA_TYPE_POSITION = 6,
        ACCOUNT_DATA_TYPE_ACCOUNT_GROUP = 0x1f,
    }

    public enum _ADI_ACCOUNT_STATUS
    {
        ACCOUNT_STATUS_LOGIN_SUCCESS = 2,
    }

    /// <summary>NewOrder2's function code, as the order service (030) sends it: 8 stock, 9 future/option.</summary>
    public enum ADIFuncCode
    {
        NewOrder_Stock = 8,
        NewOrder_FutOpt = 9,
    }

    public enum ADISide
    {
        Buy = 1,
        Sell = 2,
        BUY = Buy,
    }

    public enum ADIOrderType
    {
        Mkt = 1,
        Lmt = 2,
        SMkt = 3,
        SLmt = 4,
        SyntheticMkt = 7,
        SyntheticLmt = 8,
        MarketCenterMkt = 20,
        MarketCenterLmt = 21,
        PreMatchMkt = 22,
        PreMatchLmt = 23,
        CrossMktLmt = 24,
    }

    /// <summary>The Synthetic flag of an order: a stop order kept by the client side or not.</summary>
    public enum Synthetic
    {
        no = 0,
        yes = 1,
    }

    /// <summary>
    /// Position data types of OnAccountUpdate as the order service (030) routes and reads them: 6 the
    /// account's positions (the detail with quantities, which 030's QueryPosition asks to refill its
    /// store), 7 the intraday summary, 14 the closed positions.
    /// </summary>
    public enum ADITransactionType
    {
        ADI_UPD_POSITION = 7,
        ADI_UPD_POSITION_DETAIL = 6,
        ADI_UPD_POSITION_DETAIL_CLSOED = 14,
    }

    /// <summary>ExecType codes of a report, as the order service (030) reads them.</summary>
    public enum TCExecType
    {
        Placed = 0,
        Cancelled = 2,
        SubCancelled = 4,
        Reject = 9,
        TimeOut = 10,
        SubReject = 14,
        Stop = 20,
    }

    public enum TCOrderType
    {
        Market = 1,
        Limit = 2,
        StopMarket = 3,
        Stop = 4,
        TrailingStop = 5,
        TrailingStopLimit = 6,
    }

    public enum TCTimeInForce
    {
        ROD = 1,
        IOC = 2,
        FOK = 3,
    }
}
