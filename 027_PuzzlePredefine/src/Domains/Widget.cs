/*
 * Abstract base for widgets hosted in an MDI window. It resolves a logger, the event platform
 * factory and the global setting lazily from the service locator. It joins an event platform
 * channel by Guid and routes that channel's messages to OnEventPlatformMessage. On Loaded it takes
 * a channel from TryGetChannel if none is set, and on the first load only it runs OnFirstLoaded.
 * SendOpenWidget publishes an open request on the platform keyed by the OpenWidget channel rather
 * than the widget's Guid. The widget title is kept in Tag.
 */
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using Puzzle.Predefine.Interfaces.Services;

namespace Puzzle.Predefine.Domains
{
    public abstract class Widget : UserControl, IMasterWidget
    {
        /// <summary>
        /// Makes OnFirstLoaded run only once, although WPF can raise Loaded many times.
        /// </summary>
        private bool isInitialized = false;

        protected IMdiWindow mdiWindow = null;
        private ICommonLogs logger = null;
        /// <summary>
        /// Cached after the first successful lookup. While no location provider is set it returns
        /// null, and each access tries again.
        /// </summary>
        protected ICommonLogs Logger
        {
            get
            {
                if (logger == null && ServiceLocator.IsLocationProviderSet)
                {
                    logger = ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance();
                }
                return logger;
            }
        }

        private IEventPlatformFactory eventPlatformFactory = null;
        protected IEventPlatformFactory EventPlatformFactory
        {
            get
            {
                if (eventPlatformFactory == null && ServiceLocator.IsLocationProviderSet)
                {
                    eventPlatformFactory = ServiceLocator.Current.GetInstance<IEventPlatformFactory>();
                }
                return eventPlatformFactory;
            }
        }

        protected IEventPlatform eventPlatform = null;
        /// <summary>
        /// Guid.Empty means no channel yet; OnLoaded then tries to obtain one.
        /// </summary>
        protected Guid channel = Guid.Empty;

        private IGobalSetting gobalSetting = null;
        protected IGobalSetting GobalSetting
        {
            get
            {
                if (gobalSetting == null && ServiceLocator.IsLocationProviderSet)
                {
                    gobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();
                }
                return gobalSetting;
            }
        }

        public IMdiWindow MdiWindow
        {
            get
            {
                return this.mdiWindow;
            }
        }

        //*必須是public，否則會出現找不到建構子的錯誤
        public Widget()
        {
            this.Loaded += this.OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The lookup happens only when no channel is set, so a SetChannelId call made before
            // loading is kept.
            if (this.channel == Guid.Empty)
            {
                this.SetChannelId(this.TryGetChannel());
            }

            if (!this.isInitialized)
            {
                this.isInitialized = true;
                this.OnFirstLoaded();
            }
        }

        /// <summary>
        /// 第一次 Widget 啟動時會執行
        /// </summary>
        protected virtual void OnFirstLoaded()
        {
        }

        /// <summary>
        /// The only cleanup done here is removing the platform subscription.
        /// </summary>
        public virtual void Dispose()
        {
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
        }

        /// <summary>
        /// 更換 Widget 標題
        /// </summary>
        protected void ChangeTitle(string title)
        {
            this.Dispatcher.Invoke(() => this.Tag = title);
        }

        /// <summary>
        /// 通道相關,設定所屬通道 ID
        /// </summary>
        public virtual void SetChannelId(Guid channel)
        {
            // An empty Guid is ignored, and the current subscription stays in place.
            if (channel == Guid.Empty)
            {
                return;
            }

            if (eventPlatform != null)
            {
                // Unsubscribing from the old platform first means a channel switch does not
                // deliver messages from both channels.
                eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }

            this.channel = channel;

            // Without a factory the channel field still changes, but no new subscription is made.
            if (EventPlatformFactory != null)
            {
                // The platform is looked up by the channel Guid's string form.
                eventPlatform = EventPlatformFactory.FetchEventPlatform(this.channel.ToString());
                eventPlatform.Subscribe(this.OnEventPlatformMessage);
            }
        }
        public Guid GetChannelId()
        {
            return this.channel;
        }
        #region EventPlatform

        /// <summary>
        /// 處理此通道相關的訊息
        /// </summary>
        protected abstract void OnEventPlatformMessage(object obj);


        #endregion

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }
        public abstract string GetSettingString();
        public abstract void SetSettingString(string setting);


        public abstract void SetNewTabParameter(IMdiWindow mdiWindow, object parameter);
        protected void SendOpenWidget(string symbol, MenuGroupItems menuGroupItem, string priceString, string qtyString = "1", string brokerId = "", string accountId = "", string orderExchange = "", SymbolType symbolType = SymbolType.Undefined, bool SyncSymbol = false)
        {
            OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
            args.Symbol = symbol;
            // Quantity text that is not an integer gives 1 lot; the short overload passes an empty
            // string and so always gets 1.
            if (int.TryParse(qtyString, out int lots))
            {
                args.Lots = lots;
            }
            else
            {
                args.Lots = 1;
            }

            // A price that does not parse, including an empty string, leaves Price at 0. Parsing
            // uses the current culture.
            if (decimal.TryParse(priceString, out decimal price))
            {
                args.Price = price;
            }
            args.BrokerId = brokerId;
            args.AccountId = accountId;
            args.OrderExchange = orderExchange;
            args.SymbolType = symbolType;
            args.SyncSymbol = SyncSymbol;
            args.Args = menuGroupItem;
            args.SetChannel(EventPlatformChannelEnum.OpenWidget);

            // The platform is fetched by the OpenWidget channel, so the request goes to whoever
            // listens there, not to this widget's channel.
            this.EventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
        }

        protected void SendOpenWidget(string symbol, MenuGroupItems menuGroupItem)
        {
            // Empty price and quantity strings give Price 0 and Lots 1. Broker, account and
            // exchange are empty, and SymbolType is Undefined.
            SendOpenWidget(symbol, menuGroupItem, string.Empty, string.Empty);
        }

        /// <summary>
        /// The widget's title, which it keeps in Tag. Read on the UI thread, so any thread may ask.
        /// </summary>
        protected string WidgetTitle
        {
            get { return Dispatcher.Invoke(() => Tag as string); }
        }
    }
}
