namespace Order
{
    /// <summary>
    /// Kind of report handed to SendMessageToUC2: 0 an order report, keyed by its ReportID.
    /// </summary>
    public enum ReportType
    {
        OnRtnOrder = 0,
    }

    /// <summary>
    /// The order list's filter (UserControl2.listType, the radio buttons' Tag): 0 shows every order.
    /// </summary>
    public enum Order_List_Type
    {
        Type_AllOrder = 0,
    }

    /// <summary>
    /// Exec types below Exec_SendingX (negative ones) are orders still being sent: they drop out
    /// of the lists.
    /// </summary>
    public enum RealTime_ExecType_enum
    {
        Exec_SendingX = 0,
    }

    /// <summary>
    /// Exec type codes of an order report as the trade API sends them (0 new order accepted).
    /// </summary>
    public enum TradeAPI_ConstValue
    {
        TC_EXECTYPE_NEWOK = 0,
    }

    /// <summary>
    /// Why a closed-position query failed; the values are the DialogWindow kinds of
    /// Define.ShowMsg that ClosedPosition shows for them.
    /// </summary>
    public enum EnumFailReason
    {
        ReqClosedPositionFail = (int)I4Framework.Define.ShowMsg.showQryClosedPositionFailWindow,
        ReqClosedPositionNotSupport = (int)I4Framework.Define.ShowMsg.showQryClosedPositionNotSupportWindow,
    }

    /// <summary>
    /// DataType codes of the quote callback: 1 a quote, 6 option Greeks.
    /// </summary>
    public enum QuoteDataTypeEnum
    {
        QUOTE_DATA = 1,
        OPTION_GREEKS = 6,
    }

    /// <summary>
    /// Position query kinds sent with "ReloadPositionData" (ToggleButtons.GetPositionData hands
    /// them to QueryAccountData): 6 reloads the positions.
    /// </summary>
    public enum LockStatusEnum
    {
        RELOADING = 6,
    }

    /// <summary>
    /// Colour classes of the position grid cells: 1 red (up, gain), 2 green (down, loss), 3 and 4
    /// the limit-up and limit-down colours.
    /// </summary>
    public enum FontColor
    {
        Red = 1,
        Green = 2,
        Blue = 3,
        BrightGreen = 4,
    }

    /// <summary>
    /// The limit-price colour classes of the strategy position grid (same classes as FontColor).
    /// </summary>
    public enum ColorTypeEnum
    {
        LIMITUP = 3,
        LIMITDOWN = 4,
    }

    /// <summary>
    /// Tags of the position grid's context menu items.
    /// </summary>
    public enum MenuTagEnum
    {
        MENUITEM_COLUMN_SETTING = 1,
        MENUITEM_EXPORT_DATA,
        MENUITEM_ORDER_BOX,
        MENUITEM_ADD_TO_QUOTE,
        MENUITEM_TO_CHART,
    }

    /// <summary>
    /// Names of the framework messages that ToggleButtons sends to the position views; each
    /// value is the group name the receivers register.
    /// </summary>
    public static class MessageReceive
    {
        public const string OrderManager_FilterPositionSymbol = "OrderManager_FilterPositionSymbol";
        public const string OrderManager_PositionDataSumChange = "OrderManager_PositionDataSumChange";
        public const string OrderManager_PositionReloadOK = "OrderManager_PositionReloadOK";
        public const string OrderManager_RefreshPositionData = "OrderManager_RefreshPositionData";
        public const string OrderManager_ShowPositionCOMErrorMsg = "OrderManager_ShowPositionCOMErrorMsg";
        public const string OrderManager_UpdatePosition = "OrderManager_UpdatePosition";
        public const string OrderManager_UpdateWorkBuySellQty = "OrderManager_UpdateWorkBuySellQty";
    }
}

namespace Order.DefineCode
{
    /// <summary>
    /// Codes of an order report as ReportData reads them (ReportData writes them as
    /// DefineCode.DefineCode.X).
    /// </summary>
    public static class DefineCode
    {
        /// <summary>Exec types: 0 new, 8 cancelled, 13 parked (can be activated from the list
        /// only after parking), 31 untriggered (waits to be activated).</summary>
        public enum CExecType
        {
            CExecType_NEW = 0,
            CExecType_CANCELLED = 8,
            CExecType_PARKED = 13,
            CExecType_UNTRIGGERED = 31,
        }

        /// <summary>Order types (1 market, 2 limit, 3 stop, 4 stop limit as EditOrderWindow
        /// sends them); 0 none; quote requests and indications of interest carry no side.</summary>
        public enum COrderType
        {
            COrderType_NONE = 0,
            COrderType_Stop = 3,
            COrderType_StopLimit = 4,
            COrderType_RFQ = 16,
            COrderType_IOI = 17,
        }

        public enum CSide
        {
            CSide_Buy = 1,
            CSide_Sell = 2,
        }

        /// <summary>Position effect of a day trade.</summary>
        public enum CPosition
        {
            CPosition_DayTrade = 3,
        }

        public enum YNDefine
        {
            YNDefine_YES = 1,
        }

        /// <summary>Colour classes of the order grid: side (3 buy, 4 sell as the other grids use)
        /// and exec type (0 filled or done, 1 new, 2 cancelled, 3 rejected, 5 parked).</summary>
        public enum ColorDefine
        {
            ColorDefine_Normal = 0,
            ColorDefine_Fill = 0,
            ColorDefine_New = 1,
            ColorDefine_Cancel = 2,
            ColorDefine_Rejected = 3,
            ColorDefine_Buy = 3,
            ColorDefine_Sell = 4,
            ColorDefine_Parked = 5,
        }
    }
}
