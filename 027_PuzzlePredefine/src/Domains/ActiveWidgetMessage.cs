/*
 * Defines the messages carried over the event platform. They cover requests to open a widget (by
 * menu item, by class type or as a new tab), notices that the symbol, account or sync setting
 * changed, tab and column-change notices, and a paged symbol lookup result. Every message type
 * except SymbolLookupStruct derives from EventPlatformArgs and passes its sender and channel Guid
 * to that constructor. The symbol, account and sync-symbol notices fix their EventPlatformChannel
 * in their constructors. The open-widget args leave the channel for the sender to set with
 * SetChannel, as Widget.SendOpenWidget does.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains
{
    public class OpenWidgetEventPlatformArgs : EventPlatformArgs
    {
        /// <summary>
        /// Shares its name with the object Args of EventPlatformArgs but is a separate
        /// MenuGroupItems property that hides it. Widget.SendOpenWidget fills this one, so reading
        /// Args through an EventPlatformArgs reference gives the base property instead.
        /// </summary>
        public MenuGroupItems Args { get; set; }

        /// <summary>
        /// 設定開啟商品代碼
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// 設定開啟 Widget 時預填價格。
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 設定開啟 Widget 時預填口數。
        /// </summary>
        public int Lots { get; set; }

        /// <summary>
        /// 是否選選單一個方向
        /// </summary>
        public string Channel { get; set; }

        /// <summary>
        /// BrokerId, AccountId and OrderExchange, together with SymbolType, are what
        /// SimpleSymbolWidget.SetOpenParameter hands to IAccountService.GetTradingAccount to find
        /// the account to apply.
        /// </summary>
        public string BrokerId { get; set; }

        public string AccountId { get; set; }

        public string OrderExchange { get; set; }

        public SymbolType SymbolType { get; set; }

        public bool SyncSymbol { get; set; }

        public bool IsTopmost { get; set; }

        public string SourceGuid { get; set; }

        public IMdiWindow From { get; set; }

        /// <summary>
        /// 經由 Widget全名稱 或 使用者自訂自序 的方式開啟的 widget 元件所需參數
        /// </summary>
        public ClassTypeInfo ClassTypeInfo { get; set; }
        public string Month { get; set; }
        public string WidgetTitle { get; set; }
        public string Param { get; set; }
        public string StartUpParam { get; set; }
        /// <summary>
        /// Starts as true, so a sender that wants other behavior must set it to false explicitly.
        /// </summary>
        public bool AddNewWindow { get; set; } = true;

        /// <summary>
        /// The guid defaults to Guid.Empty. Widget.SendOpenWidget passes Guid.Empty and routes the
        /// message by EventPlatformChannel instead.
        /// </summary>
        public OpenWidgetEventPlatformArgs(object sender, Guid guid = default(Guid))
            : base(sender, guid)
        {

        }
    }

    /// <summary>
    /// AddNewTab相關屬性
    /// </summary>
    public class OpenAddNewTabWidgetEventPlatformArgs : OpenWidgetEventPlatformArgs
    {
        public bool IsAddNewTab { get; set; }

        public OpenAddNewTabWidgetEventPlatformArgs(object sender, Guid guid)
            : base(sender, guid)
        {

        }
    }

    /// <summary>
    /// 用於直接指定 Assembly Class 以開啟 Widget。
    /// </summary>
    public class OpenWidgetByClassTypeEventPlatformArgs : OpenWidgetEventPlatformArgs
    {
        /// <summary>
        /// 設定開啟 Widget 的型態
        /// </summary>
        public ClassTypeInfo ClassTypeInfo { get; set; }

        /// <summary>
        /// 額外的參數，可由開啟 widget 者自行定義。
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// The ClassTypeInfo declared in this class hides the inherited one of the same name, so
        /// the value a receiver sees depends on whether it reads through this type or through
        /// OpenWidgetEventPlatformArgs.
        /// </summary>
        public OpenWidgetByClassTypeEventPlatformArgs(object sender, Guid guid)
            : base(sender, guid)
        {

        }
    }

    /// <summary>
    /// 用於通知商品已切換。
    /// </summary>
    public class SymbolApplyEventPlatformArgs : EventPlatformArgs
    {
        /// <summary>
        /// 用於取得商品資訊。
        /// </summary>
        public SymbolInfoBase SymbolInfo { get; set; }


        public SymbolApplyEventPlatformArgs(object sender, Guid guid)
            : base(sender, guid)
        {
            // SetChannel takes effect only on its first call, so fixing SymbolApply here means any
            // later SetChannel on this object is ignored.
            this.SetChannel(EventPlatformChannelEnum.SymbolApply);
        }
    }

    /// <summary>
    /// 用於通知帳號已切換。
    /// </summary>
    public class AccountApplyEventPlatformArgs : EventPlatformArgs
    {
        /// <summary>
        /// 用於取得帳號資訊。
        /// </summary>
        public TradingAccount TradingAccount { get; set; }

        public AccountApplyEventPlatformArgs(object sender, Guid guid)
            : base(sender, guid)
        {
            // Locked to AccountApply for the same reason as the symbol notice: any later
            // SetChannel call leaves this value unchanged.
            this.SetChannel(EventPlatformChannelEnum.AccountApply);
        }
    }

    /// <summary>
    /// 用於控制顯示新分頁或是是替換新分頁
    /// </summary>
    public class AddNewTabEventPlatformArgs : EventPlatformArgs
    {
        /// <summary>
        /// 是否新增Tab
        /// </summary>
        public bool IsAddNewTab { get; set; }

        /// <summary>
        /// 是否加入Tab使用
        /// </summary>
        public int AddType { get; set; }

        /// <summary>
        /// 啟動參數
        /// </summary>
        public string StartUpParam { get; set; } = "";

        public bool IsMergeTab { get; set; }

        public AddNewTabEventPlatformArgs(object sender, Guid guid)
            : base(sender, guid)
        {

        }
    }

    /// <summary>
    /// 當DataGrid的欄位寬，發生更改時傳送的訊息。
    /// </summary>
    public class DataGridColumnChangedEventPlatformArgs : EventPlatformArgs
    {

        /// <summary>
        /// Carries no data of its own, and its constructor sets no channel, so EventPlatformChannel
        /// keeps the enum's default value.
        /// </summary>
        public DataGridColumnChangedEventPlatformArgs(object sender, Guid guid)
            : base(sender, guid)
        {

        }
    }

    /// <summary>
    /// 用於通知使用者是否允許商品同步切換。
    /// </summary>
    public class SetSyncSymbolEventPlatformArgs : EventPlatformArgs
    {
        /// <summary>
        /// 用於傳地是否允許同步。
        /// </summary>
        public bool IsSync { get; set; }

        public SetSyncSymbolEventPlatformArgs(object sender, Guid guid)
            : base(sender, guid)
        {
            // Locks the channel to SetSyncSymbol, so the only payload receivers need is IsSync.
            this.SetChannel(EventPlatformChannelEnum.SetSyncSymbol);
        }
    }

    /// <summary>
    /// 商品查詢結果。
    /// </summary>
    public class SymbolLookupStruct
    {
        /// <summary>
        /// 符合查詢條件的商品數。
        /// </summary>
        public int TotalCount { get; set; }
        /// <summary>
        /// 輸出的此頁數。
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// Get-only and created with each result, so it is never null; callers fill the existing
        /// list rather than replacing it.
        /// </summary>
        public List<SymbolInfoBase> SymbolList { get; } = new List<SymbolInfoBase>();
    }
    
}
