/*
 * Keeps the account combo box's items in step with the order service and the current symbol. Start
 * subscribes to the service's account-update event and loads the accounts at once. Each update
 * rebuilds the collection and calls Filter, which clears the selection and refills
 * TradingAccountItemsSource under the lock shared with WPF binding. Filter then raises
 * TradingAccountUpdate so the view can pick a default. Setting SymbolInfo changes the collection's
 * filter and refilters the same way.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using AccountSearch.Model;
using System.Linq;
using System.Windows.Data;

namespace AccountSearch.ViewModels
{
    public class AccountSearchViewModel : BindableBase
    {
        public event Action<AccountSearchViewModel> TradingAccountUpdate;

        #region Fileds

        /// <summary>
        /// Guards Start and Stop so the service event handler is added at most once.
        /// </summary>
        private bool isStarted = false;

        private readonly IOrderService orderService;

        private SymbolInfoBase symbolInfo;
        public SymbolInfoBase SymbolInfo
        {
            get { return symbolInfo; }
            // A new symbol with the same Symbol text as the current one is ignored, so it causes
            // no refilter or cleared selection; setting null always refilters.
            set
            {
                if(symbolInfo != null && value !=null)
                {
                    if (symbolInfo.Symbol == value.Symbol)
                    {
                        return;
                    }
                }

                symbolInfo = value;
                tradingAccountCollection.FilterSymbolInfo = value;
                Filter();
                base.RaisePropertyChanged(nameof(SymbolInfo));
            }
        }

        private TradingAccount selectedTradingAccount;
        /// <summary>
        /// 最近一次有交易過的帳號
        /// </summary>
        public TradingAccount SelectedTradingAccount
        {
            get { return selectedTradingAccount; }
            // Accepts only an account the collection contains by string form; anything else,
            // including null, clears both the account and its name. The fields are set directly so
            // the display-name setter's lookup does not run.
            set
            {
                if (value != null && tradingAccountCollection.IsContains(value))
                {
                    selectedTradingAccount = value;
                    selectedTradingAccountDisplayName = selectedTradingAccount.DisplayName;
                }
                else
                {
                    selectedTradingAccount = null;
                    selectedTradingAccountDisplayName = string.Empty;
                }
                base.RaisePropertyChanged(nameof(SelectedTradingAccountDisplayName));
                base.RaisePropertyChanged(nameof(SelectedTradingAccount));
            }
        }

        private string selectedTradingAccountDisplayName;
        public string SelectedTradingAccountDisplayName
        {
            get { return selectedTradingAccountDisplayName; }
            // Resolves the name through the current filter; an unknown or filtered-out name leaves
            // SelectedTradingAccount null while the name itself is still stored.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    selectedTradingAccount = null;
                }
                else
                {
                    selectedTradingAccount = tradingAccountCollection.GetRealTradingAccount(value);
                }
                base.RaisePropertyChanged(nameof(SelectedTradingAccount));
                SetProperty(ref selectedTradingAccountDisplayName, value);
            }
        }
        /// <summary>
        /// Full unfiltered list from the last account update; the view searches it by broker and
        /// account id.
        /// </summary>
        public List<TradingAccount> list_all_tradingAccount = new List<TradingAccount>();

        private readonly object uiThreadLockObject = new object();
        public readonly TradingAccountCollection tradingAccountCollection = new TradingAccountCollection();
        #endregion

        public ObservableCollection<string> TradingAccountItemsSource { get; } = new ObservableCollection<string>();

        public AccountSearchViewModel(IOrderService orderService)
        {
            // Lets WPF read the items from other threads as long as writers hold
            // uiThreadLockObject, as Filter does.
            BindingOperations.EnableCollectionSynchronization(TradingAccountItemsSource, uiThreadLockObject);
            this.orderService = orderService;
        }

        
        /// <summary>
        /// 交易帳號有變動時
        /// </summary>
        void OnAccountUpdate()
        {
            // Rebuilds from scratch: the collection and the list are emptied before every account
            // is reloaded from the service.
            tradingAccountCollection.Clear();
            list_all_tradingAccount.Clear();
            list_all_tradingAccount = orderService.GetTradingAccount().ToList();
            foreach (var tradingAccount in list_all_tradingAccount)
            {
                tradingAccountCollection.AddTradingAccount(tradingAccount);
            }
            Filter();
        }

        void Filter()
        {
            // Clearing first means an account that is no longer listed never stays selected; the
            // view's TradingAccountUpdate handler then picks one.
            SelectedTradingAccount = null;
            lock (uiThreadLockObject)
            {
                TradingAccountItemsSource.Clear();
                foreach (var item in tradingAccountCollection.FilterCollection)
                {
                    TradingAccountItemsSource.Add(item);
                }
            }
            TradingAccountUpdate?.Invoke(this);
        }

        public void Start()
        {
            if (isStarted)
            {
                return;
            }

            isStarted = true;
            this.orderService.OnAccountUpdate += OnAccountUpdate;

            // Loads the current accounts now instead of waiting for the first update event.
            this.OnAccountUpdate();
        }

        public void Stop()
        {
            if (!isStarted)
            {
                return;
            }

            isStarted = false;
            // Only removes the handler; loaded accounts and items stay in place for the next
            // Start.
            this.orderService.OnAccountUpdate -= OnAccountUpdate;
        }
    }
}
