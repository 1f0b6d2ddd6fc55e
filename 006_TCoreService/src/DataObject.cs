/*
 * Holds plain data and numeric codes for messages exchanged with an external trading service.
 * DataObject is a mutable record of one security's descriptive, order and price fields. Each of
 * its properties reads or writes its own backing field, with no checks or conversion. Defines
 * holds only constants and two small enums, grouped by purpose: connection results, message kinds,
 * data and security types, account queries, order actions, scaling factors and application
 * commands. Several groups reuse the same numbers, so a code only has meaning together with the
 * group it came from.
 */
using System;

namespace TCoreService
{
    /// <summary>
    /// Setters accept any value, including null. Nothing here keeps the text fields Price and
    /// StrikePrice consistent with the Int64 price properties further down.
    /// </summary>
    public class DataObject
    {
        /// <summary>
        /// Sets all thirteen string fields to empty strings, so a new object can be read or
        /// concatenated without null checks until a setter stores null. The four Int64 prices are
        /// not set here and start at the default 0.
        /// </summary>
        public DataObject()
        {
            _Symbol = "";
            _Exchange = "";
            _Security = "";
            _SecurityName = "";
            _Month = "";
            _Price = "";
            _SecurityType = "";
            _Side = "";
            _CallPut = "";
            _StrikePrice = "";
            _Qty = "";
            _BrokerID = "";
            _Account = "";

        }

        private string _Symbol;
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                _Symbol = value;
            }
        }

        private string _Exchange;
        public string Exchange
        {
            get
            {
                return _Exchange;
            }
            set
            {
                _Exchange = value;
            }
        }

        private string _Security;
        public string Security
        {
            get
            {
                return _Security;
            }
            set
            {
                _Security = value;
            }
        }

        private string _SecurityName;
        public string SecurityName
        {
            get
            {
                return _SecurityName;
            }
            set
            {
                _SecurityName = value;
            }
        }

        private string _Month;
        public string Month
        {
            get
            {
                return _Month;
            }
            set
            {
                _Month = value;
            }
        }

        private string _Price;
        public string Price
        {
            get
            {
                return _Price;
            }
            set
            {
                _Price = value;
            }
        }

        private string _SecurityType;
        public string SecurityType
        {
            get
            {
                return _SecurityType;
            }
            set
            {
                _SecurityType = value;
            }
        }

        private string _Side;
        public string Side
        {
            get
            {
                return _Side;
            }
            set
            {
                _Side = value;
            }
        }

        private string _CallPut;
        public string CallPut
        {
            get
            {
                return _CallPut;
            }
            set
            {
                _CallPut = value;
            }
        }

        private string _StrikePrice;
        public string StrikePrice
        {
            get
            {
                return _StrikePrice;
            }
            set
            {
                _StrikePrice = value;
            }
        }

        private string _Qty;
        public string Qty
        {
            get
            {
                return _Qty;
            }
            set
            {
                _Qty = value;
            }
        }

        /// <summary>
        /// The four price properties from here are Int64, so unlike the string Price they hold
        /// whole numbers only. A fractional price cannot be stored without first being scaled or
        /// rounded. A new object reports 0 here, not Defines.NUM_NO_VALUE.
        /// </summary>
        private Int64 _TradingPrice;
        public Int64 TradingPrice
        {
            get
            {
                return _TradingPrice;
            }
            set
            {
                _TradingPrice = value;
            }
        }

        private Int64 _ReferencePrice;
        public Int64 ReferencePrice
        {
            get
            {
                return _ReferencePrice;
            }
            set
            {
                _ReferencePrice = value;
            }
        }

        private Int64 _UpperLimitPrice;
        public Int64 UpperLimitPrice
        {
            get
            {
                return _UpperLimitPrice;
            }
            set
            {
                _UpperLimitPrice = value;
            }
        }

        private Int64 _LowerLimitPrice;
        public Int64 LowerLimitPrice
        {
            get
            {
                return _LowerLimitPrice;
            }
            set
            {
                _LowerLimitPrice = value;
            }
        }
        private string _BrokerID;
        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                _BrokerID = value;
            }
        }

        private string _Account;
        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                _Account = value;
            }
        }
    }
    /// <summary>
    /// Every member is const, so its value is copied into each assembly that uses it at compile
    /// time. Changing a number here means rebuilding those callers too.
    /// </summary>
    public sealed class Defines
    {
        #region Main Defines
        /// <summary>
        /// 連線狀態 Enums
        /// </summary>
        public const int CONNECT_STATUS_DISCONNECTED = 0;
        /// <summary>
        /// The ready state is -1 rather than a value above connected, so a test such as status &gt;
        /// 0 does not count it as connected.
        /// </summary>
        public const int CONNECT_STATUS_CONNECTED = 1;
        public const int CONNECT_STATUS_TCORE_READY = -1;

        /// <summary>
        /// 連線返回值 Enums
        /// </summary>
        public const int CONNECT_RETURN_CONNECTED = 2; // 已經連線
        /// <summary>
        /// Within this group the two positive values mean connected or in progress, 0 is a plain
        /// failure and every negative value is a specific failure. So result &lt;= 0 means the
        /// attempt did not succeed; for example, -4 is a connect timeout and -6 a registration
        /// failure.
        /// </summary>
        public const int CONNECT_RETURN_CONNECTING = 1;
        public const int CONNECT_RETURN_FAIL = 0; // 連線失敗
        public const int CONNECT_RETURN_FAIL_LAUNCH_TCORE = -1; // TCore啟動失敗
        public const int CONNECT_RETURN_FAIL_WAIT_TCORE_TIMEOUT = -2; // 等候TCore啟動逾時
        public const int CONNECT_RETURN_FAIL_TCORE_UNAVAILABLE = -3; // TCore無回應
        public const int CONNECT_RETURN_FAIL_CONNECT_TIMEOUT = -4; // 連線逾時
        public const int CONNECT_RETURN_FAIL_REGISTER_TIMEOUT = -5; // 註冊逾時
        public const int CONNECT_RETURN_FAIL_REGISTER_FAIL = -6; // 註冊失敗
        public const int CONNECT_RETURN_FAIL_UNDEFIND_ERROR = -9; // 不明原因錯誤或例外錯誤

        /// <summary>
        /// 訊息類型 Enums
        /// </summary>
        public const int COMMAND_MSG_TYPE_ERROR = 1; // 訊息類別: 錯誤
        /// <summary>
        /// SECURITY_LOOKUP and BROKER_READY both equal 3. A received 3 cannot be told apart by
        /// value alone, and a C# switch cannot list both as case labels.
        /// </summary>
        public const int COMMAND_MSG_SYSTEM_STATUS = 2; // 訊息類別: 系統狀態
        public const int COMMAND_MSG_SECURITY_LOOKUP = 3; // 訊息類別: 訊息交易資料
        public const int COMMAND_MSG_BROKER_READY = 3; // 訊息類別: 交易就緒通知
        public const int COMMAND_MSG_PERMISSION_READY = 4; // 訊息類別: 權限就緒通知
        public const int COMMAND_MSG_PRIVATE_STORAGE_UPDATE = 5; // 訊息類別: 個人資料更新
        public const int COMMAND_MSG_GLOBAL_STORAGE_UPDATE = 6; // 訊息類別: 系統資料更新
        public const int COMMAND_MSG_GENERAL_QUERY_RESULT = 7; // 訊息類別: 一般交易資料查詢結果
        public const int COMMAND_MSG_MEMBER_LOGIN_PROFILE = 20; // 訊息類別: 會員登入資訊
        public const int COMMAND_MSG_STOP_TCORE = 90; // 訊息類別: 停止TCORE

        /// <summary>
        /// 錯誤訊息 Enums
        /// </summary>
        public const int ERROR_CODE_CONNECT_FAIL = 1; // 連線失敗
        /// <summary>
        /// These error codes reuse 1 to 4, which the message kinds above also use, so a value must
        /// be read in the context that produced it.
        /// </summary>
        public const int ERROR_CODE_REGISTER_FAIL = 2; // 註冊失敗
        public const int ERROR_OPERATE_BEFORE_CONNECTED = 3; // 連線逾時中不能執行該動作
        public const int ERROR_BAD_DATA_PARAMETERS = 4;	// 傳送之資料格式錯誤

        /// <summary>
        /// 一般交易資料 Enums
        /// </summary>
        public const int DATA_TYPE_REALTIME			= 1; // 交易資料之類別: 即時成交資訊
        /// <summary>
        /// Values 1 to 7 have no gaps, so a range check of 1 to 7 covers the whole group. The last
        /// two names lack the TYPE_ part but belong to the same set.
        /// </summary>
        public const int DATA_TYPE_MATCH_LIST		= 2; // 交易資料之類別: 明細(Tick By Tick)
        public const int DATA_TYPE_PRICE_LIST		= 3; // 交易資料之類別: 買賣五檔
        public const int DATA_TYPE_1MK				= 4;  // 交易資料之類別: 一分K線圖
        public const int DATA_TYPE_1DK				= 5;  // 交易資料之類別: 一日K線圖		
        public const int DATA_OPTION_GREEKS			= 6; // 交易資料之類別: 選擇權相關資料
        public const int DATA_USEDEF_QUOTE			= 7; // 交易資料之類別: 組合行情

        /// <summary>
        /// 商品性質代號 Enums
        /// </summary>
        public const int SECURITY_TYPE_ALL          = 0; // 商品類別: A
        /// <summary>
        /// The numbers are not contiguous: 5 and 6 are unused here. The letter or digit in each
        /// trailing comment is not the numeric value; for example, STOCK is 1 while its comment
        /// shows R.
        /// </summary>
        public const int SECURITY_TYPE_STOCK        = 1; // 商品類別: R (股票)
        public const int SECURITY_TYPE_FUTURE       = 2; // 商品類別: 2 (期貨)
        public const int SECURITY_TYPE_OPTION       = 3; // 商品類別: 3 (選擇權)
        public const int SECURITY_TYPE_GROUP        = 4; // 商品類別: 4 (商品群組)
        public const int SECURITY_TYPE_USEDEF       = 7; // 商品類別: K (自訂商品組合)
        public const int SECURITY_TYPE_SYMBOL_STOCK = 8; // 商品類別: s, r (股票,多重代碼商品)

        /// <summary>
        /// SYMBOL_FUTURE, SYMBOL and SYMBOL_FUTOPT all equal 9, so a comparison against 9 matches
        /// all three names. SYMBOL_OPTION at 10 is the only other multi-code type.
        /// </summary>
        public const int SECURITY_TYPE_SYMBOL_FUTURE = 9; // 商品類別: 2 (期貨,多重代碼商品)
        public const int SECURITY_TYPE_SYMBOL = 9; // 商品類別: 2 (期貨,多重代碼商品) 請使用SECURITY_TYPE_SYMBOL_FUTURE
        public const int SECURITY_TYPE_SYMBOL_OPTION = 10; // 商品類別: 3 (選擇權,多重代碼商品)
        public const int SECURITY_TYPE_SYMBOL_FUTOPT = 9; // 商品類別: J (期權合約)

        /// <summary>
        /// FIX 帳號資料類型 Enums (AcnntData)
        /// </summary>
        public const int ACCOUNT_DATA_TYPE_ACCOUNT				= 1;	// 取得會員帳號
        public const int ACCOUNT_DATA_TYPE_GROUP				= 2;	// 取得群組帳號
        public const int ACCOUNT_DATA_TYPE_MARGIN				= 5;	// 取得帳號保證金
        public const int ACCOUNT_DATA_TYPE_POSITION				= 6;	// 取得帳號部位
        public const int ACCOUNT_DATA_TYPE_SUMPOSITION_ONLY		= 10;	// 取得帳號加總後部位，不含細項。
        public const int ACCOUNT_DATA_TYPE_REALTIME_POSITION	= 7;	// 取得帳號即時盤中部位
        public const int ACCOUNT_DATA_TYPE_DETAIL_POSITION		= 8;	//取得帳號庫存細項,(EROSS/javaapi)
        public const int ACCOUNT_DATA_TYPE_FUTURE_CLOSED		= 12;	// 取得國內期貨結算資料
        public const int ACCOUNT_DATA_TYPE_POSITION_ZERO		= 14;	// 清除庫存(A:成交價格=0)
        public const int ACCOUNT_DATA_TYPE_EXERCISE_STATUS		= 21;	// 履約交割狀態
        public const int ACCOUNT_DATA_TYPE_GROUP_ACCOUNT		= 31;	// 取得主從群組帳號       
        /// <summary>
        /// ACCOUNT_STATE reuses 2, the value of ACCOUNT_DATA_TYPE_GROUP, so the number alone cannot
        /// tell these two requests apart.
        /// </summary>
        public const int ACCOUNT_DATA_TYPE_ACCOUNT_STATE		= 2; // TCore_Account(帳號狀態)

        /// <summary>
        /// 交易指令 Enums (TradePack)
        /// </summary>
        public const int TRADE_EXEC_TYPE_0 = 0; // I-一般新單
        /// <summary>
        /// The names carry only the number 0 to 11, so the trailing comments are the sole
        /// description of each order action.
        /// </summary>
        public const int TRADE_EXEC_TYPE_1 = 1; // I-改價
        public const int TRADE_EXEC_TYPE_2 = 2; // I-刪單
        public const int TRADE_EXEC_TYPE_3 = 3; // I-停損新單
        public const int TRADE_EXEC_TYPE_4 = 4; // I-停損改價
        public const int TRADE_EXEC_TYPE_5 = 5; // I-停損刪單
        public const int TRADE_EXEC_TYPE_6 = 6; // I-停損轉價
        public const int TRADE_EXEC_TYPE_7 = 7; // I-減量ExecType = 2-刪單;OrgQty=0
        public const int TRADE_EXEC_TYPE_8 = 8; // I-附加單
        public const int TRADE_EXEC_TYPE_9 = 9; // I-附加單改價時回覆
        public const int TRADE_EXEC_TYPE_10 = 10; // I-附加單刪單時回覆
        public const int TRADE_EXEC_TYPE_11 = 11; // I-附加單因時間失效

        /// <summary>
        /// 取得報單資料類型 Enums
        /// </summary>
        public const int GET_REPORT_DATA_TYPE_ID            = 0; // O:以OrderID及Proxy取得報單
        public const int GET_REPORT_DATA_TYPE_ACTIVE        = 1; // 全部交易回報，需先向TCore_OrderReport註冊才會有資料，追價、減量會通知更新回報。
        public const int GET_REPORT_DATA_TYPE_FILL          = 2; //成交相關回報
        public const int GET_REPORT_DATA_TYPE_ALL           = 3; // 查詢所有報單
        
        /// <summary>
        /// 查詢方式
        /// </summary>
        public const int SYMBOL_LOOKUP_TYPE_SYNC    = 1; // 同步方式 : 執行lookupSymbol方法即返回結果
        public const int SYMBOL_LOOKUP_TYPE_ASYNC   = 2; // 非同步方式 : 執行lookupSymbol方法回返回查詢中，結果事件通知回傳

        /// <summary>
        /// 資料交換格式 (DataServiceFormatType)
        /// DSFT => (Data Service Format Type) Define a certain usage for accessing data.
        /// XML 格式 call DataService( string format = Xxx, string requtul string request)
        /// 預設為 TypeXml
        /// </summary>
        public const int DSFT_QUERY_MARGIN  = 101; // TypeQueryMargin
        public const int DSFT_QUERY_POSITION= 102; // TypeQueryPosition
        public const int DSFT_QUERY_YPOSITION = 103; // TypeQueryPosition

        /// <summary>
        /// 查詢功能商品搜尋方式 m_nSymbolLookup_Search = 0/1: Full(default)/Partial match
        /// </summary>
        public const int SymbolLookup_PartialMatch_All = 0; // 搜尋方式:全部，採取關鍵字部分匹配
        /// <summary>
        /// The partial, full and search groups each map 0 to 3 onto all, stock, future and option.
        /// The value therefore encodes only the category, and the match mode cannot be recovered
        /// from the number.
        /// </summary>
        public const int SymbolLookup_PartialMatch_STK = 1; // 搜尋方式:股票，採取關鍵字部分匹配
        public const int SymbolLookup_PartialMatch_FUT = 2; // 搜尋方式:期貨，採取關鍵字部分匹配
        public const int SymbolLookup_PartialMatch_OPT = 3; // 搜尋方式:選擇權，採取關鍵字部分匹配
        public const int SymbolLookup_FullMatch_All = 0; // 搜尋方式:全部，採取關鍵字完全一致
        public const int SymbolLookup_FullMatch_STK = 1; // 搜尋方式:股票，採取關鍵字完全一致
        public const int SymbolLookup_FullMatch_FUT = 2; // 搜尋方式:期貨，採取關鍵字完全一致
        public const int SymbolLookup_FullMatch_OPT = 3; // 搜尋方式:選擇權，採取關鍵字完全一致
        public const int SymbolLookup_Search_All = 0; // 搜尋方式:全部，採取關鍵字協助搜尋
        public const int SymbolLookup_Search_STK = 1; // 搜尋方式:股票，採取關鍵字協助搜尋
        public const int SymbolLookup_Search_FUT = 2; // 搜尋方式:期貨，採取關鍵字協助搜尋
        public const int SymbolLookup_Search_OPT = 3; // 搜尋方式:選擇權，採取關鍵字協助搜尋

        /// <summary>
        /// 連線狀態訊息  (ConnectionStatus)
        /// </summary>
        public const int CONNECTION_STATUS_RECONNECT_FAIL = -5; // 斷線重連失敗
        /// <summary>
        /// Negative values are failures or losses, 0 is in progress and 1 is success. Values 2 to 5
        /// are info, reconnecting and clear notices, so a test of status &gt; 0 would also accept
        /// those.
        /// </summary>
        public const int CONNECTION_STATUS_DISCONNECTED = -4; // 連線中斷
        public const int CONNECTION_STATUS_CONNECT_LOST = -3; // 收到中斷訊號
        public const int CONNECTION_STATUS_LOGIN_FAIL = -2; // 登入失敗
        public const int CONNECTION_STATUS_CONNECT_FAIL = -1; // 連線失敗
        public const int CONNECTION_STATUS_CONNECTING = 0; // 連線中
        public const int CONNECTION_STATUS_CONNECT_OK = 1; // 連線成功
        public const int CONNECTION_STATUS_INFO = 2; // 連線相關資訊
        public const int CONNECTION_STATUS_RECONNECTING = 3; // 重新連線中
        public const int CONNECTION_STATUS_EXCHANGE_CLEAR = 4; // 清除Exchange
        public const int CONNECTION_STATUS_SUBSECURITY_CLEAR = 5; // 清除商品訂閱

        /// <summary>
        /// 數值 Enums
        /// </summary>
        public const long NUM_NO_VALUE = long.MinValue;
        /// <summary>
        /// NUM_NO_VALUE above uses long.MinValue as an empty marker. Test for it before doing
        /// arithmetic, because Math.Abs throws on it and negating it overflows. PRICE_FACTOR is
        /// 10^10: a price of 123.45 becomes 1234500000000 as a long, and the largest long then
        /// holds prices up to about 922 million.
        /// </summary>
        public const long PRICE_FACTOR = 10000000000L; // 價格小數點10位轉Int64(long)
        /// <summary>
        /// Scales by 10^6, so a stored 2500000 divides back to 2.5, giving six decimal places.
        /// </summary>
        public const long MARGIN_FACTOR = 1000000L; //	保證金單位轉換

        /// <summary>
        /// 系統狀態 (SystemStatus)
        /// </summary>
        public const int SYSTEM_STATUS_READY = 0; // 系統啟動，初始化通訊元件 : 即等待程序初始化。
        /// <summary>
        /// These statuses are contiguous from 0 to 11 and overlap other small-number groups, so
        /// they only have meaning where a system status is expected.
        /// </summary>
        public const int SYSTEM_STATUS_INIT = 1; // 載入組態設定 : 即等待程序初始化。
        public const int SYSTEM_STATUS_START = 2; // 等待服務初始化中 : 等待程序初始化中。
        public const int SYSTEM_STATUS_UPDATE = 3; // 檢核元件組態檔是否需要更新
        public const int SYSTEM_STATUS_ENSTOP = 4; // 檢查是否有指定元件已經終止，做進一步動作
        public const int SYSTEM_STATUS_STOP = 5; // 系統關閉中
        public const int SYSTEM_STATUS_UNLOAD = 6; // 系統已關閉 : 等待使用者指令重新啟動。
        public const int SYSTEM_STATUS_LOCKSCREEN = 7; // 請求鎖屏中 : 請求伺服鎖定用戶操作畫面中(強制鎖定)。
        public const int SYSTEM_STATUS_UNLOCKSCREEN = 8; // 請求解鎖中 : 請求伺服解除用戶操作畫面。
        public const int SYSTEM_STATUS_LOGINOK = 9; // 登入成功
        public const int SYSTEM_STATUS_LOGINFAIL = 10; // 登入失敗
        public const int SYSTEM_STATUS_MESSAGE = 11; // 訊息提示

        public enum ProcessWindowHeight
        {
            /// <summary>
            /// None is 0, so an unset field of this enum type reads as None.
            /// </summary>
            None,
            Height
        }

        public enum ProcessWindowPosition
        {
            /// <summary>
            /// None is 0 and therefore the default; Left is 1 and Right is 2.
            /// </summary>
            None,
            Left,
            Right
        }

        /// <summary>
        /// The values are 0, 1, 3 and 4, with no 2 defined, so a range check of 0 to 4 would also
        /// accept an undefined value.
        /// </summary>
        public const int ENCODE_TYPE_NONE = 0;
        public const int ENCODE_TYPE_MD5 = 1;
        public const int ENCODE_TYPE_MEENCODE = 3;
        public const int ENCODE_TYPE_MIENCODE = 4;

        // AppManager Class.
        public const int APPMANAGER_TOPIC_TYPE_APP_UPDATE = 1; // App更新完成(需重新開啟App才開始生效)
        /// <summary>
        /// Topic codes 1 to 7 overlap many other groups, so compare them only where an app manager
        /// topic is expected.
        /// </summary>
        public const int APPMANAGER_TOPIC_TYPE_APP_UPDATE_FORCE = 2; // App強制更新完成
        public const int APPMANAGER_TOPIC_TYPE_CHANGE_CULTURE = 3; // 語言切換
        public const int APPMANAGER_TOPIC_TYPE_SHOW_TOP = 4; // 把視窗顯示在最上
        public const int APPMANAGER_TOPIC_TYPE_HIDE_APP = 5; // 把App藏起來
        public const int APPMANAGER_TOPIC_TYPE_SYSTEM_UPDATE = 6; // 系統套件更新通知
        public const int APPMANAGER_TOPIC_TYPE_MAINWINDOW_FOCUS = 7; // Main Window被focus

        /// <summary>
        /// Each command string equals its own identifier. Renaming the constant does not change the
        /// text sent, but editing the string does. The trailing comments show the shape of the
        /// argument that goes with each command.
        /// </summary>
        public const string I4_ChangeSymbol = "I4_ChangeSymbol"; // Exchange Param: "U|U|2330"
        public const string I4_UpdateApp = "I4_UpdateApp";  // I4_UpdateApp! "FixQuery"
        public const string I4_CheckAppUpdate = "I4_CheckAppUpdate";  // I4_CheckAppUpdate! "FixQuery"
        public const string I4_AddSymbol = "I4_AddSymbol"; // Exchange@Symbol
        public const string I4_DeleteSymbol = "I4_DeleteSymbol"; // Exchange@Symbol
        public const string I4_ShowSettlement = "I4_ShowSettlement"; // I4_ShowSettlement! 資料日期(ex:20170101)
        public const string I4_ShowMainWindow = "I4_ShowMainWindow"; // 跳出主視窗！名稱@101
        public const string I4_ShowAppStore = "I4_ShowAppStore"; // 跳出AppStore！from@listApp
        public const string I4_ExecApp = "I4_ExecApp"; // AppName! "FixQuery"
        public const string I4_ExecMCApp = "I4_ExecMCApp"; // AppName! "FixQuery"
        public const string I4_AppManagerConsole = "I4_AppManagerConsole";//智捷戰列表展開
        public const string I4_ExternalExe = "I4_ExternalExe";//開啟外部程式
        public const string I4_MCFunction = "I4_MCFunction";//開啟MC4功能 EX:"I4_MCFunction@AppManger:3"
        // Main Window
        public const int AppManager_Page_AppList = 1;
        /// <summary>
        /// Page numbers run from 1 to 9 without gaps.
        /// </summary>
        public const int AppManager_Page_NotifySetting = 2;
        public const int AppManager_Page_TradeSetting = 3;
        public const int AppManager_Page_QuoteSetting = 4;
        public const int AppManager_Page_SystemSetting = 5;
        public const int AppManager_Page_Help = 6;
        public const int AppManager_Page_Language = 7;
        public const int AppManager_Page_AdvanceSetting = 8;
        public const int AppManager_Page_AppLayout = 9;

        /// <summary>
        /// Set at -100, well outside the 1 to 9 page range, so it cannot collide with a real page.
        /// </summary>
        public const int AppManager_Page_NonDefine = -100;
        #endregion
    }
}
