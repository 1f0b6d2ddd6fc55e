/*
 * Hosts the account combo box and links it to other panels through an event platform channel. On
 * load it joins the channel if it has none, starts the view model, and publishes
 * AccountSearchInitialized the first time. Symbols arriving on the channel change the filter, and
 * an applied account sets the broker and account to reselect. Each refill while loaded runs
 * SetComboBoxDefaultSelection. Each combo box selection is published as TradingAccountSelected, or
 * held in lastSelectionItem until a channel exists.
 */
using AccountSearch.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Predefine.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace AccountSearch.Views
{
    /// <summary>
    /// AccountSearchView.xaml 的互動邏輯
    /// </summary>
    public partial class AccountSearchView : UserControl
    {
        private bool isLoaded = false;
        private AccountSearchViewModel viewModel;
        /// <summary>
        /// Guid.Empty means no channel subscription yet; it also decides whether a selection is
        /// published or held.
        /// </summary>
        private Guid channel = Guid.Empty;
        /// <summary>
        /// Broker and account to reselect after the next refill; set by an applied account message
        /// or by a selection made while a symbol filter is active.
        /// </summary>
        private string m_broker = "";
        private string m_account = "";
        /// <summary>
        /// Account restored by display name when a symbol change refilters the list.
        /// </summary>
        private TradingAccount oldTradingAccount;
        /// <summary>
        /// Selection made before a channel existed, published once the channel is set on load.
        /// </summary>
        private object lastSelectionItem = null;
        private readonly ISymbolInfoService symbolInfoService;
        private readonly IEventPlatformFactory eventPlatformFactory;
        private IEventPlatform eventPlatform;
        public AccountSearchView(IEventPlatformFactory eventPlatformFactory, IOrderService orderService, ISymbolInfoService symbolInfoService)
        {
            this.eventPlatformFactory = eventPlatformFactory;

            viewModel = new AccountSearchViewModel(orderService);
            DataContext = viewModel;
            InitializeComponent();
            this.symbolInfoService = symbolInfoService;
            // Runs before any accounts are loaded, so the items are empty and nothing is selected
            // yet.
            SetComboBoxDefaultSelection();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Paired with the removal in UserControl_Unloaded.
            viewModel.TradingAccountUpdate += ViewModel_TradingAccountUpdate;
            if (channel == Guid.Empty)
            {
                // The channel is set up on the first load, and again after a Basic Panel unload
                // released it. Other loads keep the existing subscription.
                SetChannel(this.TryGetChannel());
                if (lastSelectionItem != null)
                {
                    FireOnAccountSelected(lastSelectionItem);
                    lastSelectionItem = null;
                }
            }
            viewModel.Start();
            // Published only on the first load that has an event platform; later loads skip it.
            if (isLoaded == false && this.eventPlatform != null)
            {
                EventPlatformArgs args = new EventPlatformArgs(sender, this.channel);
                args.SetChannel(EventPlatformChannelEnum.AccountSearchInitialized);
                this.eventPlatform.Publish(args);
                isLoaded = true;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // 檢查此 UserControl 是否放在 Basic Panel (是否隸屬於 Window)
            var window = Window.GetWindow(this);
            if (window == null && this.eventPlatform != null)
            {
                // 如果 window == null，代表為一個 Basic Panel。
                // 所以我們額外進行註銷 IEventPlatform。
                eventPlatform.Unsubscribe(OnChannelMessage);
                // Resetting the channel makes the next load call SetChannel again and holds
                // selections until then.
                channel = Guid.Empty;
            }

            viewModel.TradingAccountUpdate -= ViewModel_TradingAccountUpdate;
            viewModel.Stop();
        }
        private void ViewModel_TradingAccountUpdate(AccountSearchViewModel sender)
        {
            SetComboBoxDefaultSelection();
        }
        private void SetComboBoxDefaultSelection()
        {
            // Runs the choice on the UI thread through Dispatcher.Invoke, so it works when
            // TradingAccountUpdate is raised from another thread.
            this.Dispatcher.Invoke(() =>
            {
                // Tries, in order: the remembered broker/account from the full list, else the
                // previous account if its display name is still listed, else the first listed name
                // when nothing is selected. A remembered pair that is not found falls straight to
                // the first-name step, skipping oldTradingAccount.
                if (viewModel.TradingAccountItemsSource.Count > 0)
                {
                    if (!string.IsNullOrEmpty(m_broker) && !string.IsNullOrEmpty(m_account))
                    {
                        for (int i = 0; i < viewModel.list_all_tradingAccount.Count; i++)
                        {
                            if (viewModel.list_all_tradingAccount[i].BrokerId == m_broker && viewModel.list_all_tradingAccount[i].AccountId == m_account)
                            {
                                // The setter keeps this account only if the collection contains
                                // it; otherwise the selection is cleared.
                                viewModel.SelectedTradingAccount = viewModel.list_all_tradingAccount[i];
                                return;
                            }
                        }
                    }
                    // 優先使用過去選取的 TradingAccount，因為上下交易屬性都相同
                    else if (oldTradingAccount != null)
                    {
                        for (int i = 0; i < viewModel.TradingAccountItemsSource.Count; i++)
                        {
                            if (oldTradingAccount.DisplayName == viewModel.TradingAccountItemsSource[i])
                            {
                                viewModel.SelectedTradingAccount = oldTradingAccount;
                                return;
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(viewModel.SelectedTradingAccountDisplayName))
                    {
                        viewModel.SelectedTradingAccountDisplayName = viewModel.TradingAccountItemsSource[0];
                        viewModel.tradingAccountCollection.GetRealTradingAccount(viewModel.SelectedTradingAccountDisplayName);
                    }
                }
            });
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                // With no channel yet, the selection is held and published on the next load that
                // sets one.
                if (channel == Guid.Empty)
                {
                    lastSelectionItem = viewModel.SelectedTradingAccount;
                }
                else
                {
                    FireOnAccountSelected(viewModel.SelectedTradingAccount);
                }
                // Remembers the broker and account only while a symbol filter is set, so the
                // choice comes back after later refills.
                if (viewModel.tradingAccountCollection.FilterSymbolInfo != null)
                {
                    if (viewModel.SelectedTradingAccount != null)
                    {
                        m_broker = viewModel.SelectedTradingAccount.BrokerId;
                        m_account = viewModel.SelectedTradingAccount.AccountId;
                    }
                }
            }
        }

        private void FireOnAccountSelected(object obj)
        {
            // Nothing is published until SetChannel has fetched a platform.
            if (this.eventPlatform == null) return;

            var args = new EventPlatformArgs(this, this.channel)
            { Args = obj };
            args.SetChannel(EventPlatformChannelEnum.TradingAccountSelected);

            eventPlatform.Publish(args);
        }


        void OnChannelMessage(object obj)
        {
            // Ignores messages for other channels. A symbol in Args or a
            // SymbolApplyEventPlatformArgs saves the current selection and refilters for that
            // symbol. An AccountApplyEventPlatformArgs with an account records it for reselection
            // and applies it at once.
            if (obj is EventPlatformArgs setting && setting.Guid == channel)
            {
                if (setting.Args is SymbolInfoBase symbolInfo)
                {
                    oldTradingAccount = viewModel.SelectedTradingAccount;
                    viewModel.SymbolInfo = symbolInfo;
                }
                else if (obj is AccountApplyEventPlatformArgs e1)
                {
                    if (e1.TradingAccount != null)
                    {
                        oldTradingAccount = e1.TradingAccount;
                        m_broker = e1.TradingAccount.BrokerId;
                        m_account = e1.TradingAccount.AccountId;
                        SetComboBoxDefaultSelection();
                    }
                }
                else if(obj is SymbolApplyEventPlatformArgs e2)
                {
                    oldTradingAccount = viewModel.SelectedTradingAccount;

                    viewModel.SymbolInfo = e2.SymbolInfo;
                }
            }
        }

        /// <summary>
        /// Looks up the symbol's info, caches the given account for reselection, then sets the view
        /// model's symbol; an empty symbol does nothing.
        /// </summary>
        void ApplySymbolAccount(string symbol, TradingAccount oldTradingAccount)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }

            SymbolInfoBase symbolInfo = this.symbolInfoService.GetSymbolInfo(symbol);

            // 快取交易帳號
            this.oldTradingAccount = oldTradingAccount;

            viewModel.SymbolInfo = symbolInfo;
        }

        /// <summary>
        /// Drops the handler from the previous platform before fetching the platform keyed by the
        /// new channel's string, so OnChannelMessage stays on one platform at a time.
        /// </summary>
        void SetChannel(Guid channel)
        {
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(OnChannelMessage);
            }

            this.channel = channel;
            this.eventPlatform = this.eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            this.eventPlatform.Subscribe(OnChannelMessage);
        }
    }
}
