/*
 * Shows a small window that sends a request-for-quote inquiry for one option symbol through the
 * order service, using the trading account picked by an account chooser inside the window. The
 * window talks to that chooser over an event platform keyed by its own channel Guid: it subscribes
 * when the channel is set, answers the chooser's start-up query with the symbol and current
 * account, records account selections into the view model, and unsubscribes on close. The OK
 * button sends the inquiry and closes the window, and a custom title bar template supplies close
 * and drag behaviour.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using OptionChains.ViewModels;
using Prism.Commands;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Predefine.Utilities;
using TCoreAPI;
using Puzzle.Predefine.Enum;

namespace OptionChains.Views
{
    /// <summary>
    /// RFQWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class RFQWindowView : Window, IChannelObject
    {
        private static readonly ICommonLogs commonLogs = OptionChainsModule.CommonLogs;

        /// <summary>
        /// Taken from the XAML-created DataContext; the constructor dereferences it at once, so the
        /// window needs that data context to be an RFQWindowViewModel.
        /// </summary>
        private RFQWindowViewModel viewModel;
        private IEventPlatform eventPlatform;
        private Guid channel = Guid.Empty;
        /// <summary>
        /// Must be assigned before SetChannelId runs, because the event platform is fetched through
        /// this parent's factory.
        /// </summary>
        private OptionChainsView parent;

        public RFQWindowView(string symbol, OptionChainsView optionChainsView)
        {
            InitializeComponent();
            parent = optionChainsView;
            // A window of its own has no widget above it to take a channel from, so it gets a
            // new one here, before the account chooser inside it looks for it.
            SetChannelId(Guid.NewGuid());
            viewModel = this.DataContext as RFQWindowViewModel;
            viewModel.Symbol = symbol;//兼容
            //兼容系统环境
            Window owner = Application.Current.MainWindow;
            this.Owner = owner;

            // The product label is built from the instrument's SetPRIADJ value together with the
            // symbol.
            var inInfo = Util.GetInstrumentInfo(symbol);
            string strSetPRIADJ = inInfo.SetPRIADJ;
            string product = Util.GetProductShowNameWithSetPRIADJ(symbol, strSetPRIADJ);
            text_product.Text = product;

            btn_ok.Click += btn_ok_Click;
            this.Closed += RFQWindowView_Closed;
            Loaded += RFQWindowView_Loaded;

            //主题处理
            object theme = Func.GetAppCommonProperty("AppExtendedResources", "");
            // Only the exact string "Dark" switches to the dark window style; any other theme
            // value keeps the default style.
            if (theme.ToString() == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
            }
        }

        private void RFQWindowView_Loaded(object sender, RoutedEventArgs e)
        {
            // 获取Channel等事件平台相关的信息
            if (channel == Guid.Empty)
            {
                // Only takes a channel from the surroundings when none has been set yet.
                this.SetChannelId(this.TryGetChannel());
            }
        }

        #region IChannelObject
        public Guid GetChannelId()
        {
            return this.channel;
        }

        /// <summary>
        /// Unsubscribes from the old platform before switching, so changing channels leaves one
        /// live subscription, on the platform for the new channel only.
        /// </summary>
        public void SetChannelId(Guid channel)
        {
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }

            this.channel = channel;
            // The platform is looked up by the Guid's string form, so every object using the same
            // channel shares one platform.
            this.eventPlatform = this.parent.eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            this.eventPlatform.Subscribe(OnEventPlatformMessage);
        }
        #endregion

        private void RFQWindowView_Closed(object sender, EventArgs e)
        {
            if (this.eventPlatform != null)
            {
                // Stops the closed window from receiving, and acting on, further channel messages.
                this.eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
        }

        private void OnEventPlatformMessage(object obj)
        {
            try
            {
                var e = obj as EventPlatformArgs;
                // Messages carrying another channel's Guid are ignored, even if they arrive on
                // this platform.
                if (e != null && e.Guid == this.channel)
                {
                    switch (e.EventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.TradingAccountSelected:

                            var ta = e.Args as TradingAccount;
                            commonLogs.Debug(this, "[OnEventPlatformMessage] TradingAccountSelected " + ta.BrokerId + " " + ta.AccountId);
                            // The view model keeps this account, and the OK button later reads it
                            // back as SelectTradingAccount.
                            viewModel.SetAccount(e.Args as TradingAccount, this.channel);
                            break;
                        case EventPlatformChannelEnum.AccountSearchInitialized:
                            // The account chooser inside this window asks, once loaded, for the
                            // symbol and account. Without a symbol there is nothing to report, so
                            // the query is ignored rather than answered with an account alone.
                            if (!String.IsNullOrEmpty(this.viewModel.Symbol))
                            {
                                //通知商品改变
                                var symbolEventArgs = new SymbolApplyEventPlatformArgs(this, this.channel);
                                // The symbol is published before the account, so the chooser
                                // receives the symbol first.
                                symbolEventArgs.SetChannel(EventPlatformChannelEnum.SymbolApply);
                                var symbolInfo = OptionChainsModule.SymbolInfoService.GetSymbolInfo(this.viewModel.Symbol);
                                symbolEventArgs.SymbolInfo = symbolInfo;
                                this.eventPlatform.Publish(symbolEventArgs);

                                //通知账户改变
                                var accountEventArgs = new AccountApplyEventPlatformArgs(this, this.channel);
                                accountEventArgs.SetChannel(EventPlatformChannelEnum.TradingAccountSelected);
                                accountEventArgs.TradingAccount = this.viewModel.SelectTradingAccount;
                                this.eventPlatform.Publish(accountEventArgs);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling a message is logged and swallowed, so one bad message
                // does not stop later ones.
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 发送一键询价
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //发送一键询价
                OptionChainsModule.OrderService.GeneralQuery(0, "ReqForInquiry", "SYMBOL=" + viewModel.Symbol, 1, viewModel.SelectTradingAccount.BrokerId + "-" + viewModel.SelectTradingAccount.AccountId);
                commonLogs.Debug(this, "TradeAPI.GeneralQuery ReqForInquiry SYMBOL=" + viewModel.Symbol + " BroderID=" + viewModel.SelectTradingAccount.BrokerId + " Account=" + viewModel.SelectTradingAccount.AccountId);
                // Reached only if the query call returns without throwing; on an exception the
                // window stays open and the error is logged.
                Close();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region TITLEBAR
        public override void OnApplyTemplate()
        {
            // Template parts are looked up by name and may be missing, so each is wired only when
            // found.
            Button bt_close = GetTemplateChild("PART_Close") as Button;
            if (bt_close != null)
            {
                bt_close.Click += btn_close_Click;
            }

            Border bdr = GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the user move the window by its custom title bar while the left button
            // is held.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
