/*
 * Channel identifiers taken by the EventPlatformChannelEnum overloads of
 * IEventPlatformFactory.FetchEventPlatform, an alternative to naming a channel by string. Every
 * member has an explicit value, running without gaps from 0 to 79, and no two members share a
 * value, so ToString on any member returns its own name.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum EventPlatformChannelEnum
    {
        /// <summary>
        /// Undefined is 0, so a channel field left unset names no channel.
        /// </summary>
        Undefined = 0,
        AllQuotes = 1,
        CommInfoServ = 2,
        GlobalServ = 3,
        Greeks = 4,
        MarketStatus = 5,
        MenuCommand = 6,
        OpenWindow = 7,
        OrderAccountUpdated = 8,
        OrderConnected = 9,
        QuoteChannelForSpots = 10,
        QuoteChannelForOptions = 11,
        QuoteConnected = 12,
        OrderDisconnected = 13,
        QuoteDisconnected = 14,
        ServiceIO = 15,
        SubscriptionAidInternal = 16,
        SubscriptionAid = 17,
        ServiceIOCommonInitialized = 18,
        ServiceIOCommonInitializeFail = 19,
        /// <summary>
        /// Members 20 to 26 carry the AppManager prefix and are separate members from
        /// OrderConnected, QuoteConnected, OrderDisconnected and QuoteDisconnected.
        /// </summary>
        AppManagerOrderConnected = 20,
        AppManagerQuoteConnected = 21,
        AppManagerOrderDisconnected = 22,
        AppManagerQuoteDisconnected = 23,
        AppManagerUpdateForce = 24,
        AppManagerUpdate = 25,
        AppManagerSystemUpdate = 26,
        SymbolQuoteFocusChange = 27,
        I4FrameworkMessage = 28,
        UIFrameworkSendMessage = 29,
        UIFrameworkReceiveMessage = 30,

        SymbolSelected = 31,
        TradingAccountSelected = 32,
        OpenWidget = 33,

        AddWidgetToMdi = 34,
        ResolveWidgetByMdi = 35,

        AccountSearchInitialized = 36,
        ExchangeSearchInitialized = 37,
        ClassTypeInfoInitialized = 38,

        SymbolApply = 39,
        AccountApply = 40,
        GetApplySymbol = 41,

        GetSelectionSymbols = 42,

        ExchangeInfoSelected = 43,
        ClassTypeInfoSelected = 44,

        FilterSymbolType = 45,

        SymbolInfoUpdate = 46,

        CloseWidgetByMdi = 47,

        GetSelectionExchangeInfo = 48,
        GetSelectionClassTypeInfo = 49,

        GetSelectionAccount = 50,

        SetMdiChildFocus = 51,

        CloseMdiChildByMdi = 52,

        CloseMdiChildByWidgetContainer = 53,

        ChangeSymbol = 54,

        SetSyncSymbol = 55,

        OpenPageByMdiContainer = 56,

        /// <summary>
        /// Paired by name: QueryCanOpenVolume with CanOpenVolumeUpdate here, and QueryParityByRef
        /// with ReturnParityByRef at 63 and 64.
        /// </summary>
        QueryCanOpenVolume = 57,
        CanOpenVolumeUpdate = 58,

        SummaryPositionGreeksUpdate = 59,

        SilentMode = 60,

        FilterAccount = 61,

        OrderTypeMatrixUpdate = 62,

        QueryParityByRef = 63,
        ReturnParityByRef = 64,

        UpdateOpenedWidgetItem = 65,

        UpdateOrderStrategy = 66,
        StrategySelected = 67,

        /// <summary>
        /// A pick made in a symbol search or picker for the widget on the same channel
        /// (AddNewTabEventPlatformArgs: apply it, or add it as a new tab).
        /// </summary>
        AddNewTab = 68,

        /// <summary>
        /// The symbol picker's own traffic between its panes.
        /// </summary>
        EventPlatformChannel_SystemOrderStrategy = 69,
        /// <summary>
        /// Members 69 to 74 keep the EventPlatformChannel_ prefix in their names, so they must be
        /// referred to with it.
        /// </summary>
        EventPlatformChannel_SymbolInfoList = 70,
        EventPlatformChannel_SymbolInfoPicker = 71,
        EventPlatformChannel_ExchangeInfoPickerView = 72,
        EventPlatformChannel_ClassTypeInfoPickerView = 73,
        EventPlatformChannel_ClassTypeInfoList = 74,
        RequestClassInfo = 75,
        RefreshClassInfo = 76,
        ClassInfoResponse = 77,

        EVENT_PLATFORM_RECONNECT_TXSVR = 78,

        /// <summary>
        /// A new member needs an explicit value above 79; reusing a taken number would make two
        /// names equal and leave ToString to return only one of them.
        /// </summary>
        OpenSymbolSearchSendChannel = 79,
    }
}
