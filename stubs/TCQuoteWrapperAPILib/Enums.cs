// Stands in for the trading server's client library TCQuoteWrapperAPILib (a COM library not served here):
// written from this program's callers; it connects nowhere.
namespace TCQuoteWrapperAPILib
{
    /// <summary>DataType codes of OnQuoteData and SubQuote (1 quote, 6 Greeks, 7 user-defined).</summary>
    public enum OnQuoteDataType
    {
        LAPI_QUOTE_DATA_TYPE_QUOTE = 1,
        LAPI_QUOTE_DATA_TYPE_GREEKS = 6,
    }

    public enum ENUM_StorageDataType
    {
        SDT_API_WARP_GREEKS_DATA = 6,
    }

    public enum SubQuoteType
    {
        DATAUSEDEFQUOTE = 7,
    }

    public enum DataKind
    {
        DATA_OHLC = 4,
        DATA_USEDEF_QUOTE = 7,
        DATA_SINGLE_HIS_OHLC_WITH_TICK = 11,
    }

    /// <summary>SymbolType codes of OnQuoteData: 1 stock, 2 future, 3 option.</summary>
    public enum SecurityType
    {
        UD = 7,
    }

    public enum TCGreeksEngineStatus
    {
        TCGES_DISABLED = 0,
    }

    /// <summary>MsgType of OnCommandMsg: 2 is the connection (system) message.</summary>
    public enum eSYSTEM_MESSAGE_TYPE
    {
        STM_CONNECTION = 2,
    }

    /// <summary>MsgCode of a connection message: 0 disconnected, 1 connected.</summary>
    public enum eSYSTEM_MESSAGE_CONNECTION
    {
        STE_DISCONNECT = 0,
        STE_CONNECTION = 1,
        STE_CLEARSERIES = 3,
    }
}
