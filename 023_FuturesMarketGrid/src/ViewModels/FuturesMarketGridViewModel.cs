/*
 * Drives a futures quote grid: class types become a flat ItemsSource of group headers, each
 * followed by quote rows, and live quote, position and working-order events are routed to those
 * rows. SetClass either builds the grid at once or parks its input until the symbol service raises
 * ServiceReady; InitializeItemsSource stops the feeds, clears everything, rebuilds and calls
 * Start. updateMap, keyed by symbol, links each event to its rows and is guarded by
 * readerWriterLockSlim, while ItemsSource changes take uiThreadLockObject. Positions and working
 * quantities are kept per account and summed over list_filter_account, where an empty list means
 * all accounts.
 */
using System;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Diagnostics;
using System.Windows.Data;
using System.Threading;

namespace FuturesMarketGrid.ViewModels
{
    public class FuturesMarketGridViewModel : BindableBase
    {
        /// <summary>
        /// Exchange code of the first class type in the last list built into the grid.
        /// </summary>
        public string Exchange { get; private set; }

        public string Title
        {
            get { return this.title; }
            set
            {
                if (this.title == value)
                {
                }
                else
                {
                    this.title = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        private string title;
        /// <summary>
        /// List parked by SetClass(List) while the symbol service is not ready; ServiceReady builds
        /// it and resets it to null.
        /// </summary>
        private List<ClassTypeInfo> classTypeInfo;

        /// <summary>
        /// Exchange code and the set of non-index class codes last put into the grid;
        /// SymbolInfoUpdate rebuilds the grid from it.
        /// </summary>
        public Tuple<string, HashSet<string>> CurrentClass { get; set; }

        /// <summary>
        /// True while InitializeItemsSource rebuilds the grid; both SetClass overloads return
        /// without effect while it is set.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                if (this.isLoading != value)
                {
                    this.isLoading = value;
                    this.RaisePropertyChanged(nameof(IsLoading));
                }
            }
        }

        /// <summary>
        /// True between Start and Stop; keeps the services from being subscribed twice, or
        /// unsubscribed when they were never subscribed.
        /// </summary>
        public bool IsStarted
        {
            get { return isStarted; }
            set
            {
                if (this.isStarted != value)
                {
                    this.isStarted = value;
                    this.RaisePropertyChanged(nameof(IsStarted));
                }
            }
        }

        /// <summary>
        /// Exchange and class codes parked by SetClass(string, HashSet) until the symbol service is
        /// ready; an empty string and null mean nothing is parked.
        /// </summary>
        private string saveExchange = string.Empty;
        private HashSet<string> saveClassTypeInfo = null;

        /// <summary>
        /// Starts true and is set false by the first InitializeItemsSource, so a caller can tell
        /// whether a class list was ever applied.
        /// </summary>
        public bool IsFirstApplyClassType { get; private set; } = true;
        Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService quoteService = null;

        IOrderService orderService = null;

        public ISymbolInfoService symbolInfoService = null;

        public ObservableCollection<BindableBase> ItemsSource { get; } = new ObservableCollection<BindableBase>();

        /// <summary>
        /// Maps each symbol to its quote rows, which hold QuoteCount rows from every class type
        /// that lists that symbol. Its keys are the symbols subscribed in Start and unsubscribed in
        /// Stop.
        /// </summary>
        private readonly Dictionary<string, List<QuoteItemModel>> updateMap = new Dictionary<string, List<QuoteItemModel>>();

        /// <summary>
        /// Passed to EnableCollectionSynchronization so that ItemsSource can be changed off the UI
        /// thread while the view reads it under this same lock.
        /// </summary>
        private readonly object uiThreadLockObject = new object();

        /// <summary>
        /// The write lock is held while updateMap and ItemsSource are cleared or filled, and event
        /// handlers take the read lock while they walk updateMap.
        /// </summary>
        private readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();

        private bool isLoading = false;
        private bool isStarted = false;

        public FuturesMarketGridViewModel(Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService quoteService, IOrderService orderService, Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService symbolInfoService)
        {
            BindingOperations.EnableCollectionSynchronization(ItemsSource, uiThreadLockObject);
            this.quoteService = quoteService;
            this.orderService = orderService;
            this.symbolInfoService = symbolInfoService;
            // These three handlers stay attached for the object's lifetime and are removed only in
            // Release, while the quote and position handlers are attached in Start.
            this.symbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;

            this.symbolInfoService.ServiceReady += SymbolInfoService_ServiceReady;
            this.orderService.OnWorgingOrderQty += OrderService_OnWorgingOrderQty;
        }

        /// <summary>
        /// Replays whatever SetClass parked while the service was not ready. The string-based
        /// request runs first, so if both were parked, the list-based one builds last and its grid
        /// is the one that remains.
        /// </summary>
        private void SymbolInfoService_ServiceReady()
        {
            if (!string.IsNullOrEmpty(saveExchange) && saveClassTypeInfo != null)
            {
                SetClass(saveExchange, saveClassTypeInfo);
                saveExchange = string.Empty;
                saveClassTypeInfo = null;
            }

            if (classTypeInfo != null)
            {
                InitializeItemsSource(classTypeInfo);
                classTypeInfo = null;
            }
        }

        /// <summary>
        /// Rebuilds the grid from CurrentClass so the rows follow the changed symbol info; the call
        /// does nothing while IsLoading is set.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            if (CurrentClass != null)
            {
                SetClass(CurrentClass.Item1, CurrentClass.Item2);
            }
        }

        /// <summary>
        /// Account key mapped to symbol mapped to the latest working buy quantity; the next field
        /// holds the sell side. Each event replaces the stored value rather than adding to it.
        /// </summary>
        Dictionary<string, Dictionary<string, int>> dict_workingBuyQty = new Dictionary<string, Dictionary<string, int>> { };
        Dictionary<string, Dictionary<string, int>> dict_workingSellQty = new Dictionary<string, Dictionary<string, int>> { };
        /// <summary>
        /// Accounts whose figures are summed into rows, where an empty list counts every account. A
        /// change reaches all rows only after UpdateWorkingOrderQty() and UpdatePositionQty() are
        /// called with no symbol.
        /// </summary>
        public List<string> list_filter_account = new List<string> { };

        /// <summary>
        /// Stores the quantity for the account, symbol and side, then recomputes that symbol's
        /// rows. An empty account drops the event and an empty symbol does nothing, while a BSType
        /// other than buy or sell stores nothing but still triggers the recompute.
        /// </summary>
        private void OrderService_OnWorgingOrderQty(string acct, string exchange, string symbol, int BSType, int workingQty)
        {
            try
            {
                readerWriterLockSlim.EnterReadLock();
                // The finally block still releases the read lock on this early return.
                if (string.IsNullOrEmpty(acct)) return;
                if (!string.IsNullOrEmpty(symbol))
                {
                    if (BSType == (int)Puzzle.Predefine.Domains.Services.Order.BSType.Buy)
                    {
                        if (!dict_workingBuyQty.ContainsKey(acct))
                        {
                            dict_workingBuyQty[acct] = new Dictionary<string, int>();
                        }
                        dict_workingBuyQty[acct][symbol] = workingQty;
                    }
                    else if (BSType == (int)Puzzle.Predefine.Domains.Services.Order.BSType.Sell)
                    {
                        if (!dict_workingSellQty.ContainsKey(acct))
                        {
                            dict_workingSellQty[acct] = new Dictionary<string, int>();
                        }
                        dict_workingSellQty[acct][symbol] = workingQty;
                    }
                    UpdateWorkingOrderQty(symbol);
                }

            }
            finally
            {
                if (readerWriterLockSlim.IsReadLockHeld)
                {
                    readerWriterLockSlim.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Given a symbol, sums that symbol's buy and sell quantities over the filtered accounts
        /// and writes them to its rows. With no symbol, zeroes every row first, then totals every
        /// symbol and writes those totals. Example: accounts A and B hold 3 and 2 buy on X with an
        /// empty filter, so X's rows get WorkingLong 5; filtering to A alone gives 3.
        /// </summary>
        public void UpdateWorkingOrderQty(string Symbol = "")
        {
            if (!string.IsNullOrEmpty(Symbol))
            {
                int num_workingbuyqty = 0;
                int num_workingsellqty = 0;
                foreach (var acct in dict_workingBuyQty.Keys.ToList())
                {
                    if (list_filter_account.Count == 0 || list_filter_account.Contains(acct))
                    {
                        if (dict_workingBuyQty[acct].ContainsKey(Symbol))
                        {
                            num_workingbuyqty += dict_workingBuyQty[acct][Symbol];
                        }
                    }
                }
                foreach (var acct in dict_workingSellQty.Keys.ToList())
                {
                    if (list_filter_account.Count == 0 || list_filter_account.Contains(acct))
                    {
                        if (dict_workingSellQty[acct].ContainsKey(Symbol))
                        {
                            num_workingsellqty += dict_workingSellQty[acct][Symbol];
                        }
                    }
                }
                // A symbol that is not shown in the grid is still stored, but no row is updated.
                if (updateMap.ContainsKey(Symbol))
                {
                    var quoteItems = updateMap[Symbol];
                    for (int i = 0; i < quoteItems.Count; i++)
                    {
                        quoteItems[i].WorkingLong = num_workingbuyqty;
                        quoteItems[i].WorkingShort = num_workingsellqty;
                    }
                }
            }
            else
            {
                // Zeroing first matters because a symbol whose orders have all gone has no entry
                // in buydict or selldict and would otherwise keep its old value.
                foreach (var symbol in updateMap.Keys)
                {
                    var quoteItems = updateMap[symbol];
                    for (int i = 0; i < quoteItems.Count; i++)
                    {
                        quoteItems[i].WorkingLong = 0;
                        quoteItems[i].WorkingShort = 0;
                    }
                }
                var buydict = new Dictionary<string, int>();
                var selldict = new Dictionary<string, int>();
                foreach (var acct in dict_workingBuyQty.Keys.ToList())
                {
                    if (list_filter_account.Count == 0 || list_filter_account.Contains(acct))
                    {
                        foreach (var symbol in dict_workingBuyQty[acct].Keys.ToList())
                        {
                            if (!buydict.ContainsKey(symbol)) buydict[symbol] = 0;
                            buydict[symbol] += dict_workingBuyQty[acct][symbol];
                        }
                    }
                }
                foreach (var acct in dict_workingSellQty.Keys.ToList())
                {
                    if (list_filter_account.Count == 0 || list_filter_account.Contains(acct))
                    {
                        foreach (var symbol in dict_workingSellQty[acct].Keys.ToList())
                        {
                            if (!selldict.ContainsKey(symbol)) selldict[symbol] = 0;
                            selldict[symbol] += dict_workingSellQty[acct][symbol];
                        }
                    }
                }

                foreach (var symbol in buydict.Keys)
                {
                    if (updateMap.ContainsKey(symbol))
                    {
                        var quoteItems = updateMap[symbol];
                        for (int i = 0; i < quoteItems.Count; i++)
                        {
                            quoteItems[i].WorkingLong = buydict[symbol];
                        }
                    }
                }
                foreach (var symbol in selldict.Keys)
                {
                    if (updateMap.ContainsKey(symbol))
                    {
                        var quoteItems = updateMap[symbol];
                        for (int i = 0; i < quoteItems.Count; i++)
                        {
                            quoteItems[i].WorkingShort = selldict[symbol];
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Key is BrokerID-AccountID, and the inner map holds the latest position quantity reported
        /// for each symbol.
        /// </summary>
        Dictionary<string, Dictionary<string, int>> dict_acc_position = new Dictionary<string, Dictionary<string, int>> { };

        /// <summary>
        /// Attached only between Start and Stop. It replaces the stored quantity for the account
        /// and symbol, then recomputes that symbol's rows.
        /// </summary>
        private void OrderService_OnPosition(Position position, string txId, bool isLast)
        {
            try
            {
                readerWriterLockSlim.EnterReadLock();
                // Same key format that OrderService_OnPositionRemove builds, so removals find
                // these entries.
                string acct = position.BrokerID + "-" + position.AccountID;
                if (!dict_acc_position.ContainsKey(acct)) dict_acc_position[acct] = new Dictionary<string, int>();
                dict_acc_position[acct][position.Symbol] = position.Quantity;
                UpdatePositionQty(position.Symbol);
            }
            finally
            {
                if (readerWriterLockSlim.IsReadLockHeld)
                {
                    readerWriterLockSlim.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Works like UpdateWorkingOrderQty, but for positions. Given a symbol, it sums the
        /// filtered accounts' quantities into that symbol's rows; with none, it zeroes every row
        /// and then writes every symbol's total. Example: A holds 4 of X and B holds 1, so X's rows
        /// get Position 5.
        /// </summary>
        public void UpdatePositionQty(string Symbol = "")
        {
            if (!string.IsNullOrEmpty(Symbol))
            {
                int num_position = 0;
                foreach (var acct in dict_acc_position.Keys.ToList())
                {
                    if (list_filter_account.Count == 0 || list_filter_account.Contains(acct))
                    {
                        if (dict_acc_position[acct].ContainsKey(Symbol)) num_position += dict_acc_position[acct][Symbol];
                    }
                }
                if (updateMap.ContainsKey(Symbol))
                {
                    var quoteItems = updateMap[Symbol];
                    for (int i = 0; i < quoteItems.Count; i++)
                    {
                        quoteItems[i].Position = num_position;
                    }
                }
            }
            else
            {
                foreach (var symbol in updateMap.Keys)
                {
                    var quoteItems = updateMap[symbol];
                    for (int i = 0; i < quoteItems.Count; i++)
                    {
                        quoteItems[i].Position = 0;
                    }
                }
                var posdict = new Dictionary<string, int>();
                foreach (var acct in dict_acc_position.Keys.ToList())
                {
                    if (list_filter_account.Count == 0 || list_filter_account.Contains(acct))
                    {
                        foreach (var symbol in dict_acc_position[acct].Keys.ToList())
                        {
                            if (!posdict.ContainsKey(symbol)) posdict[symbol] = 0;
                            posdict[symbol] += dict_acc_position[acct][symbol];
                        }
                    }
                }
                foreach (var symbol in posdict.Keys)
                {
                    if (updateMap.ContainsKey(symbol))
                    {
                        var quoteItems = updateMap[symbol];
                        for (int i = 0; i < quoteItems.Count; i++)
                        {
                            quoteItems[i].Position = posdict[symbol];
                        }
                    }
                }
            }

        }

        /// <summary>
        /// A null symbolList clears the position on every row, and a list clears only those
        /// symbols. The account's entries in dict_acc_position are dropped, and the rows are then
        /// refilled from the remaining accounts.
        /// </summary>
        private void OrderService_OnPositionRemove(string exchange, string brokerId, string accountId, List<string> symbolList)
        {
            try
            {
                readerWriterLockSlim.EnterReadLock();

                string acct = brokerId + "-" + accountId;
                if (dict_acc_position.ContainsKey(acct))
                {
                    // Symbols not present in the account's map are ignored by Remove.
                    if (symbolList == null) dict_acc_position.Remove(acct);
                    else foreach (var removedSymbol in symbolList) dict_acc_position[acct].Remove(removedSymbol);
                }

                if (symbolList == null)
                {
                    foreach (var quoteItems in updateMap.Values)
                    {
                        foreach (QuoteItemModel quoteItem in quoteItems)
                        {
                            quoteItem.RemovePosition();
                        }
                    }
                }
                else
                {
                    foreach (var symbol in symbolList)
                    {
                        if (updateMap.ContainsKey(symbol))
                        {
                            var quoteItems = updateMap[symbol];
                            for (int i = 0; i < quoteItems.Count; i++)
                            {
                                quoteItems[i].RemovePosition();
                            }
                        }
                    }
                }
                // A full recompute, since clearing a row also wipes the share that other accounts
                // still hold on that symbol.
                UpdatePositionQty();
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }
        }
        /// <summary>
        /// Attached only between Start and Stop. Rows are looked up by quoteData.Symbol rather than
        /// by the symbol argument, and every row of that symbol gets the same quote.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quoteData)
        {
            try
            {
                readerWriterLockSlim.EnterReadLock();

                if (updateMap.ContainsKey(quoteData.Symbol))
                {
                    var quoteItems = updateMap[quoteData.Symbol];
                    for (int i = 0; i < quoteItems.Count; i++)
                    {
                        quoteItems[i].UpdateQuote(quoteData);
                    }
                }
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored while a rebuild runs or when the list is empty. If the service is not ready, the
        /// list is parked, and a later list replaces an earlier one.
        /// </summary>
        public void SetClass(List<ClassTypeInfo> list)
        {
            if (IsLoading || list.Count == 0)
            {
                return;
            }

            if (symbolInfoService.IsSymbolInfoServiceReady)
            {
                InitializeItemsSource(list);
            }
            else
            {
                classTypeInfo = list;
            }
        }

        /// <summary>
        /// The exchange and title come from list[0] only. Stop must run while updateMap still holds
        /// the old symbols so that they get unsubscribed; the map and ItemsSource are then cleared
        /// under the write lock and rebuilt, and Start subscribes the new symbols.
        /// </summary>
        private void InitializeItemsSource(List<ClassTypeInfo> list)
        {
            Exchange = list[0].ExchangeInfo.Code;
            Title = list[0].ExchangeInfo.GetDisplayExchange();
            IsFirstApplyClassType = false;

            Stop();
            // Stays set through the rebuild, so SetClass calls that arrive meanwhile return early.
            IsLoading = true;

            readerWriterLockSlim.EnterWriteLock();
            updateMap.Clear();
            lock (uiThreadLockObject)
            {
                ItemsSource.Clear();
            }
            readerWriterLockSlim.ExitWriteLock();

            var classList = AddToItemSource(list);

            // Records only the codes actually added, with index classes left out, so a
            // SymbolInfoUpdate rebuild asks for the same set.
            CurrentClass = Tuple.Create(Exchange, classList);
            IsLoading = false;

            // Start does nothing if no futures rows were added, because updateMap is then empty.
            Start();
        }

        /// <summary>
        /// For each non-index class type in order, appends a GroupItemModel header followed by
        /// QuoteCount rows for each non-index futures symbol, and records every row in updateMap.
        /// Returns the codes of the class types added. Example: a class with two symbols whose
        /// QuoteCount is 3 yields one header and six rows.
        /// </summary>
        private HashSet<string> AddToItemSource(List<ClassTypeInfo> list)
        {
            var hashSet = new HashSet<string>();

            try
            {
                readerWriterLockSlim.EnterWriteLock();

                for (int i = 0; i < list.Count; i++)
                {
                    var classTypeInfo = list[i];

                    // An index class type gets no header, and its code is left out of the returned
                    // set.
                    if (classTypeInfo.IsIndex)
                    {
                        continue;
                    }

                    hashSet.Add(classTypeInfo.Code);
                    GroupItemModel expanderGroup = new GroupItemModel();

                    expanderGroup.GroupName = classTypeInfo.Name;

                    lock (uiThreadLockObject)
                    {
                        ItemsSource.Add(expanderGroup);
                    }

                    foreach (var item in classTypeInfo.SymbolInfoHashSet)
                    {
                        // Entries that are not FutureSymbolInfo, or that are index symbols, add no
                        // rows; a class type made only of such entries still gets its header.
                        if (item is FutureSymbolInfo futureSymbolInfo)
                        {
                            if (futureSymbolInfo.IsIndex)
                            {
                                continue;
                            }

                            if (!updateMap.ContainsKey(futureSymbolInfo.Symbol))
                            {
                                updateMap.Add(futureSymbolInfo.Symbol, new List<QuoteItemModel>());
                            }

                            // Row 0 of a symbol takes the group header as its expander, while rows
                            // 1 and later take row 0. Each symbol's extra rows therefore hang
                            // under its first row, and every first row hangs under the header.
                            ExpanderModel expander = expanderGroup;
                            for (int j = 0; j < futureSymbolInfo.QuoteCount; j++)
                            {
                                QuoteItemModel quoteItem = new QuoteItemModel(j,futureSymbolInfo, expander);
                                if (j == 0)
                                {
                                    expander = quoteItem;
                                }

                                updateMap[futureSymbolInfo.Symbol].Add(quoteItem);

                                lock (uiThreadLockObject)
                                {
                                    ItemsSource.Add(quoteItem);
                                }
                            }
                        }
                    }
                    // The group is expanded only after all of its rows have been added.
                    expanderGroup.IsExpanded = true;
                }
            }
            finally
            {
                if (readerWriterLockSlim.IsWriteLockHeld)
                {
                    readerWriterLockSlim.ExitWriteLock();
                }
            }

            return hashSet;
        }

        /// <summary>
        /// Looks up each futures class code for the exchange and passes the ones it finds to
        /// SetClass(List). Codes with no class info are skipped, and if none are found the list
        /// overload returns without change. When the service is not ready, the exchange and codes
        /// are parked for ServiceReady, replacing any pair parked earlier.
        /// </summary>
        public void SetClass(string exchange, HashSet<string> classTypeList)
        {
            if (IsLoading)
            {
                return;
            }

            if (symbolInfoService.IsSymbolInfoServiceReady)
            {
                List<ClassTypeInfo> list = new List<ClassTypeInfo>();
                foreach (var classTypeCode in classTypeList)
                {
                    var classTypeInfo = symbolInfoService.GetClassTypeInfo(exchange, classTypeCode, SymbolType.Futures.ToString());
                    if (classTypeInfo == null)
                    {
                        continue;
                    }

                    list.Add(classTypeInfo);
                }

                SetClass(list);
            }
            else
            {
                saveExchange = exchange;
                saveClassTypeInfo = classTypeList;
            }
        }

        /// <summary>
        /// Subscribes quotes for each symbol in updateMap and requests positions for all of them in
        /// one query, passing empty strings for the remaining arguments.
        /// </summary>
        private void SubSymbol()
        {
            try
            {
                readerWriterLockSlim.EnterReadLock();

                HashSet<string> hashSet = new HashSet<string>();

                foreach (var item in updateMap)
                {
                    Debug.Assert(!hashSet.Contains(item.Key));
                    hashSet.Add(item.Key);
                    quoteService.SubSymbol(item.Key);
                }
                orderService.QueryPosition(string.Empty, string.Empty, string.Empty, hashSet, string.Empty);
            }
            finally
            {
                if (readerWriterLockSlim.IsReadLockHeld)
                {
                    readerWriterLockSlim.ExitReadLock();
                }
            }
        }

        private void UnSubSymbol()
        {
            try
            {
                readerWriterLockSlim.EnterReadLock();

                foreach (var item in updateMap)
                {
                    quoteService.UnSubSymbol(item.Key);
                }
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Requires at least one symbol in updateMap. The handlers are attached before the
        /// working-quantity query and the subscriptions are sent, so replies to those requests
        /// reach this object.
        /// </summary>
        public void Start()
        {
            if (!IsStarted && updateMap.Count > 0)
            {
                IsStarted = true;
                quoteService.OnQuoteData += QuoteService_OnQuoteData;
                orderService.OnPosition += OrderService_OnPosition;
                orderService.OnPositionRemove += OrderService_OnPositionRemove;
                orderService.QueryWorkingOrderQty(string.Empty);
                SubSymbol();
            }
        }

        /// <summary>
        /// Detaches the handlers that Start attached and unsubscribes every symbol in updateMap;
        /// the working-order handler stays attached until Release.
        /// </summary>
        public void Stop()
        {
            if (IsStarted)
            {
                IsStarted = false;
                quoteService.OnQuoteData -= QuoteService_OnQuoteData;
                orderService.OnPosition -= OrderService_OnPosition;
                orderService.OnPositionRemove -= OrderService_OnPositionRemove;

                UnSubSymbol();
            }
        }

        /// <summary>
        /// Detaches the handlers added in the constructor and in Start. Stop runs after ItemsSource
        /// is cleared and still unsubscribes, because updateMap keeps its symbols.
        /// </summary>
        public void Release()
        {
            symbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;

            symbolInfoService.ServiceReady -= SymbolInfoService_ServiceReady;
            orderService.OnWorgingOrderQty -= OrderService_OnWorgingOrderQty;
            ItemsSource.Clear();

            Stop();
        }
    }
}
