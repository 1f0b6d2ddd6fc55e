namespace I4Framework
{
    /// <summary>
    /// The framework's enums and constants, in one class: callers write Define.X, or import it with
    /// <c>using static I4Framework.Define;</c>. Values that the code sends to the trading server or
    /// compares with numbers keep what the callers show (side 1 buy / 2 sell; time in force
    /// 1 ROD / 2 IOC / 3 FOK; order type 1 market / 2 limit; position effect 1 close / 11 covered
    /// close; product 8 stock / 9 futures and options).
    /// </summary>
    public static class Define
    {
        /// <summary>An int field that holds no value yet.</summary>
        public const int INT_UNDEFINED = int.MinValue;

        /// <summary>The kind of a log line. Func.SystemLogger writes it at the level its name says.</summary>
        public enum LogStatus
        {
            Action, CORRECT, CatchError, Critical, DBG, DEBG, DEBUG, DETAIL, Debug, Driver, E, ERR,
            ERROR, EXCEPTION, EXEC, Enter, Error, Exception, FAIL, FATAL, Fail, Fatal,
            FileLogAndWindow, FileLogOnly, INF, INFO, INFORMATION, Info, LOG4NET_DEBUG_LEVEL,
            LOG4NET_ERR_LEVEL, LOGINFO, LOGSTATUS_ERROR, LOGSTATUS_SYSTEM, LOG_ALERT, LOG_DEBUG,
            LOG_ERROR, LOG_FUNC, LOG_INFO, LOG_INFORMATION, LV_SYSTEM, Log, LogError, LogNotify,
            LogTrace, Log_CRITICAL, Log_INFO, MSG, Message, N, NONE, NORMAL, Normal, PROCESS,
            STAGE, STAT, STATUS, SUCCESS, SYS, SYSTEM, SYSTEM_ERROR, SYSTEM_INFO, SYS_ERROR,
            SYS_INFO, TIP, TRACE, Trace, Trade, UnKnown, UserAction, WARN, WARNING, Warn, Warning,
            Write, Write_With_Both, _Debug, _ERROR, _ERROR_LOG, _INFO, debug, error, status, 忽略,
            錯誤        }

        /// <summary>The kind of a framework message; receivers get it in OnFrameworkMessageEx.</summary>
        public enum MessageType
        {
            DEFAULT, ALL, ALLWIN, Action, All, AppManager, AppMessage, Attention, BROADCAST,
            Broadcast, COMMAND, CONTROL, CREATEVIEW, CUSTOM_COMMAND, ChangeBidAskMode,
            ChangeDefaultAccount, Cmd_CloseProcessByName, Command, ContentRecevie, DLLTypeQuote,
            DataGrid, FUNCTION, FormMessage, FormTextEvent, Framework, Function, GUI_Event,
            General, GeneralForwarding, Global, Global_CrossCommunicate, HeaderMenu, INFOMATION,
            INVOKE, Info, InsideMessage, JumpScrollViewer, KeepDataToDict, Local, MakeOrder,
            Message, ModelMessage, ModuleCall, MsgUserDefine, NOTIFY_SUB, Normal, Notice, Notify,
            OPCNotify, ORDER, OperationInstruction, OptionSheets, Order, OrderManager,
            P_ACCOUNT_ABOUT, PagetoPage, Plugin, Portal, PushListView, REGULAR_DELEGATE, Reload,
            SCRIPT_CALLBACK_MESSAGEBOX, SEND_TO_ALL, SETUP_SECTION, SaveCommonProperty, Silent,
            TCPlusProc, Trade, TunnelValue, TypeFunction, UI_RELATION, UPDATE_TEXT, USER_COMMAND_1,
            UpdateFrozenColumn, ValueChanged, 立即執行        }

        /// <summary>The host's events raised on the apps' I4EventInitialize, and download results.</summary>
        public enum Status
        {
            Start, ComponentsReady, MainWindowReady, MainWindowActived, LOADED_AGAIN, LOADED_COMMON_AGAIN,
            Failed, FAILED, Exception
        }

        /// <summary>Names of the start-up settings, given as environment variables to started apps.</summary>
        public static class AppCommandLine
        {
            public const string LANGUAGE = "LANGUAGE";
            public const string CULTURE = "CULTURE";
            public const string ENABLE_SUDDENLY_CHANGED_PROTOCOLS = "ENABLE_SUDDENLY_CHANGED_PROTOCOLS";
        }

        /// <summary>Keys of global permanent data.</summary>
        public static class AppGlobalPermanentName
        {
            public const string SINGLE_APP_MODE = "SingleAppMode";
            public const string SYSTEM_CATEGORY = "SystemCategory";
            public const string DEPARTMENT_LIST = "DepartmentList";
        }

        /// <summary>Defaults of the kernel options kept in global permanent data.</summary>
        public static class KernelConfigOption
        {
            public const string BackupCommOverallPeriod = "";
            public const string BackupCommTotalAssetsByCoin = "";
        }

        /// <summary>Side codes of the position-close calls: SELL (1) closes a long, BUY (2) a short.
        /// An order's own Side is 1 buy, 2 sell, so a close sends the other member's value.</summary>
        public enum OP_SIDE { SELL = 1, BUY = 2 }

        public enum ORDER_COND { MARKET = 1, STOP = 3, STOP_LIMIT = 4, CHASE = 5, BBook = 6, GO_BLOCK = 7 }

        /// <summary>The price a close order takes.</summary>
        public enum ORDER_PRICE_TYPE { MARKET = 0, BID = 1, ASK = 2, STOP = 3, STOP_LIMIT = 4 }

        /// <summary>Time in force: the order of the time-in-force combo items (index 1, 2, 3).</summary>
        public enum ORDER_ATTR { ROD = 1, IOC = 2, FOK = 3 }

        public enum POSITION_EFFECT { CLOSE = 1, COVERED_CLOSE = 11 }

        /// <summary>The function code of NewOrder2: 8 stock, 9 futures and options.</summary>
        public enum PRODUCT_TYPE { STOCK_TW = 8, FUTURE = 9 }

        /// <summary>0 a plain order, 1 cancel what is not filled at once.</summary>
        public enum SLICEDTYPE { CANCELALL = 1 }

        public enum TRADE_QUERY { ExeAgreement }

        public enum OrderBoxType { New, Close, Exercise, DoExercise }

        public enum OrderBoxKind { SingleOrder, CloseOrder }

        public enum SideEnum { Buy, Sell, Cover }

        /// <summary>Message kinds of the DialogWindow, given to it as int.</summary>
        public enum DialogType { OK = 0 }

        public enum UIDialogType { CLOSE_NO_COVER = 100, CLOSE_NO_COVERED = 101 }

        /// <summary>The launcher's DialogWindow kinds (its int type): 4 a loading box with a title, 22 type 22.</summary>
        public static class DiaLogType
        {
            public const int LOADING = 4;
            public const int SHOW22 = 22;
        }

        public enum ShowMsg { showQryClosedPositionFailWindow = 1, showQryClosedPositionNotSupportWindow = 2 }

        /// <summary>Negative counts that a closed-position query answers instead of an item count.</summary>
        public enum CallbackCount
        {
            NEG_ACCOUNT_STATUS_SERVER_NO_SUPPORT = -2,
            NEG_ACCOUNT_STATUS_SERVER_RESPONSE_DATA_ERROR_OR_BROKER_NO_SUPPORT = -3
        }

        /// <summary>Message and data codes of the quote and trade callbacks.</summary>
        public enum CodeInfo
        {
            FUNCTION_REPLY = 1, R_REQUEST_SUCCSEED_ENGINE_CONNECT = 1001, R_REQUEST_SUCCSEED__ENGINE_ACTIVE = 1002,
            DATA_SNAPSHOT = 2, SECURITY_STOCK = 1, SECURITY_FUTURE = 2, SECURITY_OPTION = 3
        }

        /// <summary>Colour classes of the option sheets' quote rows.</summary>
        public enum QuoteColor : byte { Base = 0, MonthRow = 1 }

        public enum DataGridRow0Type { StyleType = 0 }

        public enum VerticalDataGridRowType { Data3 = 3 }

        // Quote data kinds (DataType) and symbol kinds (SymbolType) of OnQuoteData; 7 is the
        // user-defined quote.
        public const int DATA_TYPE_SYMBOLS = 1;
        public const int DATA_TYPE_GREEKS = 2;
        public const int DATA_TYPE_STOCK = 1;
        public const int DATA_TYPE_FUTURE = 2;
        public const int DATA_TYPE_OPTION = 3;

        // Account data kinds of OnAccountUpdate / QueryAccountData.
        public const int ACCOUNT_DATA_TYPE_FUTURE_CLOSED = 12;
        public const int ACCOUNT_DATA_TYPE_EXERCISE_STATUS = 21;
        public const int ACCOUNT_DATA_TYPE_COMBINATIONORDER = 32;
    }
}
