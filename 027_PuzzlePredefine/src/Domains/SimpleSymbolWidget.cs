/*
 * A widget that holds a current symbol and trading account and announces both on its channel.
 * SetOpenParameter resolves the symbol through ISymbolInfoService and the account through
 * IAccountService from the open arguments. ApplySymbol and ApplyTradingAccount then store and
 * publish them. Each publish sends a SymbolApply or AccountApply message both to the event
 * platform and to the MDI window's title content. The symbol is published again on Loaded and on
 * GetApplySymbol, and both symbol and account on AccountSearchInitialized, so components that
 * subscribe late still get the current state. Both services are resolved lazily from the service
 * locator.
 */
using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Windows;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// 含有 Symbol 和交易帳號可用來搜尋行情和帳務資訊的 Widget。
    /// </summary>
    public abstract class SimpleSymbolWidget : Widget, IMasterOpenWidget
    {
        /// <summary>
        /// 商品資訊。
        /// </summary>
        protected SymbolInfoBase symbolInfo;

        /// <summary>
        /// The account most recently applied through ApplyTradingAccount.
        /// </summary>
        protected TradingAccount tradingAccount;
        /// <summary>
        /// The account resolved by SetOpenParameter. It is never cleared, and
        /// AccountSearchInitialized republishes it in preference to tradingAccount.
        /// </summary>
        private TradingAccount openWidgetTradingAccount;

        private ISymbolInfoService symbolInfoService;
        /// <summary>
        /// Resolved on first access and cached. While no location provider is set it returns null,
        /// and each access tries again.
        /// </summary>
        protected ISymbolInfoService SymbolInfoService
        {
            get
            {
                if (symbolInfoService == null && ServiceLocator.IsLocationProviderSet)
                {
                    symbolInfoService = ServiceLocator.Current.GetInstance<ISymbolInfoService>();
                }

                return symbolInfoService;
            }
        }

        private IAccountService accountService;

        /// <summary>
        /// Lazily resolved and cached like SymbolInfoService, and null while no location provider
        /// is set.
        /// </summary>
        protected IAccountService AccountService
        {
            get
            {
                if (accountService == null && ServiceLocator.IsLocationProviderSet)
                {
                    accountService = ServiceLocator.Current.GetInstance<IAccountService>();
                }

                return accountService;
            }
        }

        public SimpleSymbolWidget()
        {
            this.Loaded += SimpleSymbolWidget_Loaded;
        }

        /// <summary>
        /// The base constructor registers Widget.OnLoaded first, so it runs before this handler and
        /// has already tried to set the channel. A symbol applied before loading is then published
        /// on that channel.
        /// </summary>
        void SimpleSymbolWidget_Loaded(object sender, RoutedEventArgs e)
        {
            if(symbolInfo != null)
            {
                PublishApplySymbol(symbolInfo);
            }
        }

        /// <summary>
        /// 接收 EventPlatform 訊息。
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            // Only EventPlatformArgs whose Guid matches this widget's channel are handled;
            // everything else is ignored.
            if (obj is EventPlatformArgs e && e.Guid == this.channel)
            {
                switch (e.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.AccountSearchInitialized:

                        //因為現在Widget開啟會先訂閱EventPlatform再SetOpenParameter
                        //所以啟動就會publish打帳號查詢，開啟後的第二次publish，symbolInfo會被設定上去
                        //因此如果帳號查詢物件還沒註冊，就看不見任何回應。
                        //因此補上symbolInfo的publish。
                        if (symbolInfo != null)
                        {
                            this.PublishApplySymbol(symbolInfo);
                        }

                        // The break makes the account from the open parameters win, even if
                        // ApplyTradingAccount has since set a different tradingAccount.
                        if (this.openWidgetTradingAccount != null)
                        {
                            this.PublishApplyAccount(this.openWidgetTradingAccount);
                            break;
                        }

                        if (this.tradingAccount != null)
                        {
                            this.PublishApplyAccount(this.tradingAccount);
                        }

                        break;
                    // Lets another component ask for the current symbol; nothing is sent if no
                    // symbol has been applied.
                    case EventPlatformChannelEnum.GetApplySymbol:
                        if (symbolInfo != null)
                        {
                            this.PublishApplySymbol(symbolInfo);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 設定 Widget 所需資料也可後續設定
        /// </summary>
        public virtual void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            // An empty symbol returns before the account lookup, so an account given in the same
            // args is not applied either.
            if (string.IsNullOrEmpty(openWidgetEventPlatformArgs.Symbol))
            {
                string logMessage = $"{nameof(SimpleSymbolWidget)} SetOpenParameter() OpenWidgetEventPlatformArgs.Symbol";
                this.Logger.Debug(logMessage);
                return;
            }
            else
            {
                // A failed lookup is only logged, and the method still goes on to resolve the
                // account.
                SymbolInfoBase symbolInfo = this.SymbolInfoService.GetSymbolInfo(openWidgetEventPlatformArgs.Symbol);
                if (symbolInfo == null)
                {
                    this.Logger.Debug($"ISymbolInfoService GetSymbolInfo() is null. Symbol = {openWidgetEventPlatformArgs.Symbol}");
                }
                else
                {
                    ApplySymbol(symbolInfo);
                }
            }

            TradingAccount tradingAccount = this.AccountService.GetTradingAccount(openWidgetEventPlatformArgs.BrokerId, openWidgetEventPlatformArgs.AccountId, openWidgetEventPlatformArgs.OrderExchange, openWidgetEventPlatformArgs.SymbolType);
            if (tradingAccount == null)
            {
                this.Logger.Debug($"ISymbolInfoService GetTradingAccount() is null. BrokerId = {openWidgetEventPlatformArgs.BrokerId}, AccountId = {openWidgetEventPlatformArgs.AccountId}, OrderExchange = {openWidgetEventPlatformArgs.OrderExchange}, SymbolType = {openWidgetEventPlatformArgs.SymbolType.ToString()}");
            }
            else
            {
                ApplyTradingAccount(tradingAccount);
                // Recorded after ApplyTradingAccount has already stored and published the account.
                openWidgetTradingAccount = tradingAccount;
            }
        }

        /// <summary>
        /// 設定 Widget 標題
        /// </summary>
        protected virtual void ApplyTitle(string title)
        {
            // Dispatcher.Invoke runs synchronously on the UI thread. The title is kept in Tag,
            // which Widget.WidgetTitle reads.
            Dispatcher.Invoke(() =>
            {
                string tag = title;
                return this.Tag = tag;
            });
        }

        /// <summary>
        /// A null account is ignored, so the previous account stays and nothing is published.
        /// </summary>
        protected virtual void ApplyTradingAccount(TradingAccount tradingAccount)
        {
            if (tradingAccount == null)
            {
                return;
            }

            this.tradingAccount = tradingAccount;

            this.PublishApplyAccount(tradingAccount);
        }

        /// <summary>
        /// 處理 SymbolInfo 更動後的行為
        /// *必定儲存 symbolInfo
        /// *必定設定 Widget 標題
        /// *必定發送訊息供其他元件使用
        /// </summary>
        protected virtual void ApplySymbol(SymbolInfoBase symbolInfoBase)
        {
            // A null symbol is ignored: the stored symbol, the title and the listeners are all
            // left unchanged.
            if (symbolInfoBase == null)
            {
                return;
            }

            this.symbolInfo = symbolInfoBase;

            ApplyTitle(symbolInfoBase.Name);

            PublishApplySymbol(symbolInfoBase);
        }

        protected virtual void PublishApplySymbol(SymbolInfoBase symbolInfoBase)
        {
            // The platform and the MDI window each receive their own args instance. Either one is
            // skipped when it is null.
            SymbolApplyEventPlatformArgs args = new SymbolApplyEventPlatformArgs(this, this.channel)
            {
                SymbolInfo = symbolInfoBase
            };

            if (this.eventPlatform != null)
            {
                this.eventPlatform.Publish(args);
            }

            args = new SymbolApplyEventPlatformArgs(this, this.channel)
            {
                SymbolInfo = symbolInfoBase
            };

            if (this.mdiWindow != null)
            {
                this.mdiWindow.SendMessageToTitleContent(args);
            }
        }

        /// <summary>
        /// Mirrors PublishApplySymbol: a separate AccountApply message for the event platform and
        /// for the MDI window, each sent only when present.
        /// </summary>
        protected virtual void PublishApplyAccount(TradingAccount tradingAccount)
        {
            AccountApplyEventPlatformArgs args = new AccountApplyEventPlatformArgs(this, this.channel)
            {
                TradingAccount = tradingAccount
            };

            if (this.eventPlatform != null)
            {
                this.eventPlatform.Publish(args);
            }

            args = new AccountApplyEventPlatformArgs(this, this.channel)
            {
                TradingAccount = tradingAccount
            };

            if (this.mdiWindow != null)
            {
                this.mdiWindow.SendMessageToTitleContent(args);
            }
        }
    }
}
