/*
 * Menu item and widget identifiers, each an explicit value inside the band of its MenuGroup:
 * ItemOrder_GenericOrder is 2005, inside the Order band that starts at MenuGroup_Order's 2000, and
 * widgets start at MenuGroup_Widget's 90000. Values within each band run without gaps, and no two
 * members share a value, so ToString and Enum.GetName return a single name for each.
 */
using System;

namespace Puzzle.Predefine.Enum.Menu
{
    public enum MenuGroupItems
    {
        /// <summary>
        /// No widget: an open request that names none.
        /// </summary>
        None = 0,

        // Quote
        ItemQuote_Quotes = 1000,
        ItemQuote_TimeAndSales = 1001,
        ItemQuote_FuturesMarketGrid = 1002,
        ItemQuote_OptionSheets = 1003,
        ItemQuote_OptionsMatrix = 1004,

        //Order
        ItemOrder_FlashOrders = 2000,
        ItemOrder_OrderTicketView = 2001,
        ItemOrder_IntegrationOrder = 2002,
        ItemOrder_ExcelDDE = 2003,
        ItemOrder_SyntheticFutures = 2004,
        ItemOrder_GenericOrder = 2005,
        ItemOrder_OptionMatrixOrder = 2006,
        ItemOrder_OptionPriceDifferenceOrder = 2007,
        ItemOrder_CustomSpreadTrade = 2008,
        ItemOrder_OptionAutoOrder = 2009,
        ItemOrder_OptionAutoArrangeOrder = 2010,

        //DataReport
        ItemDataReport_OrderReport = 3000,
        ItemDataReport_MatchReport = 3001,
        ItemDataReport_RealtimeBalance = 3002,
        ItemDataReport_FlashOrderMonitor = 3003,
        ItemDataReport_LastBalance = 3004,
        ItemDataReport_DebugCommodityInfoList = 3005,

        //Account
        ItemAccount_QueryFund = 4000,
        ItemAccount_QueryCloseOrder = 4001,

        //Analysis
        ItemAnalysis_PositionGraphAnalysis = 5000,
        ItemAnalysis_OptionVolatilityAnalysis = 5001,
        ItemAnalysis_OptionVolatilityIndexAnalysis = 5002,
        ItemAnalysis_ExecA00123 = 5003,
        ItemAnalysis_OptionCalculator = 5004,
        ItemAnalysis_AutoTradeAbnormal = 5005,
        ItemAnalysis_PositionAnalyzer = 5006,
        ItemAnalysis_VolatilityTrendView = 5007,
        ItemAnalysis_TechnologyChartView = 5008,
        ItemAnalysis_TrendChartView = 5009,
        ItemAnalysis_TechChart = 5010,
        ItemAnalysis_CandlestickChart = 5011,
        /// <summary>
        /// Quote_Menu_Multi_Kbar at 5012 sits in the Analysis band despite its Quote_Menu prefix,
        /// so any grouping by value places it under MenuGroup_Analysis.
        /// </summary>
        Quote_Menu_Multi_Kbar = 5012,
        

        //Transaction Setting
        ItemTransactionSetting_OpenTradeAccount = 6000,
        ItemTransactionSetting_OpenQuoteConnection = 6001,
        ItemTransactionSetting_OrderQuoteTradeModule = 6002,
        ItemTransactionSetting_OrderSetting = 6003,
        ItemTransactionSetting_ExcelAPISetting = 6004,
        ItemTransactionSetting_VolatilityCurveManagement = 6005,
        ItemTransactionSetting_AutoHedgeSettings = 6006,
        ItemTransactionSetting_YieldCurveManagement = 6007,
        ItemTransactionSetting_OptionSeriesParameters = 6008,
        ItemTransactionSetting_SpotManagement = 6009,
        ItemTransactionSetting_ExchangeRate = 6010,
        ItemTransactionSetting_OmnibusSetting = 6011,
        ItemTransactionSetting_RiskSettingWindow = 6012,

        //System Setting
        ItemSystemSetting_ExportOrDeleteLog = 7000,
        ItemSystemSetting_SystemEventLog = 7001,
        ItemSystemSetting_PreferenceSetting = 7002,
        ItemSystemSetting_DebugCreateCommodityList = 7003,
        ItemSystemSetting_ExitSystem = 7004,
        /// <summary>
        /// Likewise Quote_Menu_WindowListenerSetting at 7005 falls in the System Setting band,
        /// under MenuGroup_SystemSetting by value.
        /// </summary>
        Quote_Menu_WindowListenerSetting = 7005,

        //MakeMarket
        ItemMakeMarket_OptionTrading = 8000,
        ItemMakeMarket_MakeMarketRecord = 8001,
        ItemMakeMarket_DataAPISetting = 8002,

        //Information
        ItemInformation_AboutSystem = 9000,
        ItemInformation_Help = 9001,

        //Test
        ItemTest_ModuleAViewA = 10000,
        ItemTest_ModuleBViewA = 10001,
        ItemTest_ModuleCViewA = 10002,

        /// <summary>
        /// The Test band runs without gaps from 10000 to 10016; the blank line only groups members
        /// visually.
        /// </summary>
        ItemTest_TestModuleQuoteViewA = 10003,
        ItemTest_TestModuleReportViewA = 10004,
        ItemTest_TestModuleOrderViewA = 10005,
        ItemTest_TestModulePositionViewA = 10006,
        ItemTest_TestModuleCompositeViewA = 10007,
        ItemTest_ReportModuleView = 10008,
        ItemTest_FilledReportModuleView = 10009,
        ItemTest_PositionModuleView = 10010,
        ItemTest_MarginModuleView = 10011,
        ItemTest_ExerciseModuleView = 10012,
        ItemTest_QuoteListModuleView = 10013,
        ItemTest_PositionTrackerModuleView = 10014,
        ItemTest_OrderFillsView = 10015,
        ItemTest_AutoHedgeView = 10016,

        //Diagnostics
        ItemDiagnostics_Main = 11000,


        //Widget
        ItemWidget_SymbolSearch = 90000,
        /// <summary>
        /// Widget values run from 90000 to 90019 here, and ItemWidget_PositionMonitor at the end of
        /// the enum takes 90020.
        /// </summary>
        ItemWidget_AccountSearch = 90001,
        ItemWidget_SymbolPicker = 90002,
        ItemWidget_ExchangeSearch = 90003,
        ItemWidget_ClassTypeSearch = 90004,
        ItemWidget_FuturesSymbolPicker = 90005,
        ItemWidget_OptionsSymbolPicker = 90006,
        ItemWidget_StockSymbolPicker = 90007,
        ItemWidget_DomTrader = 90008,
        ItemWidget_OptionChains = 90009,
        ItemWidget_OptionSkew = 90010,
        ItemWidget_RealTimeFund = 90011,
        ItemWidget_StockQuote = 90012,
        ItemWidget_VolCurveManager = 90013,
        ItemWidget_QuikVol = 90014,
        ItemWidget_OptionBreakdown = 90015,
        ItemWidget_StrategySetting = 90016,
        ItemWidget_StrategyOrder = 90017,
        ItemWidget_StrategySelector = 90018,
        ItemWidget_StrategyMonitor = 90019,

        // Title and mask regions of the window that hosts a widget (MenuContext.MdiChildTitleRegionType
        // and MdiChildMaskRegionType hold the member's name as a region name); not menu items.
        MdiChildTitle = 99000,
        /// <summary>
        /// Region values 99000 to 99009 lie outside every MenuGroup band and match no MenuGroup
        /// value.
        /// </summary>
        MdiChildLogoTitle = 99001,
        MdiChildLogoMask = 99002,
        NewOrderMask = 99003,
        DailyBars = 99004,
        Functions = 99005,
        PositionMarquee = 99006,
        StrategyOrderMask = 99007,
        SymbolSelect = 99008,
        /// <summary>
        /// ToString on any of these members yields the member's name, so renaming one changes the
        /// text it produces, this one included.
        /// </summary>
        未分類項目 = 99009,

        // Part 004's position monitor (PositionMonitorModule registers it).
        ItemWidget_PositionMonitor = 90020,
    }
}
