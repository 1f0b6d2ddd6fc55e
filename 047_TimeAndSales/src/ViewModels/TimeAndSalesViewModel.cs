/*
 * Keeps a newest-first list of trades for one symbol, fed by a subscription to the quote service.
 * SetSymbol stops the old subscription, resets the list under the write lock and subscribes again.
 * Each data notification carries the total trade count. A background task fetches only the indices
 * not yet loaded, and either builds the initial list in two stages or prepends new trades. Rows
 * are linked to their neighbours, coloured against bid and ask, and grouped by runs of equal
 * price. Worker threads write ItemsSource under uiThreadLockObject so the bound grid can share it.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TimeAndSales.DataStruct;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Utilities;
using System.Threading;
using System.Windows.Data;

namespace TimeAndSales.ViewModels
{
    public class TimeAndSalesViewModel : BindableBase
    {
        /// <summary>
        /// Number of feed trades already loaded, which is also the next index to fetch. It is reset
        /// to zero on a symbol change and advanced only after a batch completes.
        /// </summary>
        private int currentCount;
        private IQuoteService quoteService;
        private ISymbolInfoService symbolInfoService;
        /// <summary>
        /// Serialises background loads with each other and with symbol resets. Only the write lock
        /// is taken.
        /// </summary>
        private readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Newest trade at index 0, oldest at the end.
        /// </summary>
        public ObservableCollection<TimeSalesData> ItemsSource { get; }
        /// <summary>
        /// Raised from the worker thread, with the load lock still held, once the first rows are in
        /// the list.
        /// </summary>
        public event Action<TimeAndSalesViewModel> Loaded;
        /// <summary>
        /// How many of the newest trades the initial load fetches first, before it fetches the
        /// older ones.
        /// </summary>
        private int firstDataCount = 100;
        /// <summary>
        /// Quantity threshold the view's filters compare each row's Qty with. A change raises
        /// PropertyChanged, which the view answers by refiltering.
        /// </summary>
        private int hihgLightQty = 10;
        public int HihgLightQty
        {
            get
            {
                return hihgLightQty;
            }
            set
            {
                if (hihgLightQty == value)
                    return;
                hihgLightQty = value;
                RaisePropertyChanged("HihgLightQty");
            }
        }
        private bool isLoading;
        /// <summary>
        /// True from a symbol change until the initial batch is in. While it is true, the match
        /// list handler uses the two-stage load.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                if (isLoading == value)
                    return;
                isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        private string symbol;
        /// <summary>
        /// Runs SetSymbol on any change. An unknown symbol leaves the field unchanged and the feed
        /// stopped, but the change notification is still raised.
        /// </summary>
        public string Symbol
        {
            get
            {
                return symbol;
            }
            set
            {
                if (symbol != value)
                {
                    SetSymbol(value);
                    RaisePropertyChanged(nameof(Symbol));
                }
            }
        }
        /// <summary>
        /// Registered with WPF through EnableCollectionSynchronization, so the bound grid and the
        /// worker threads take the same lock around collection changes.
        /// </summary>
        private readonly object uiThreadLockObject = new object();
        /// <summary>
        /// Keeps the handler attached, and the subscription made, at most once at a time.
        /// </summary>
        private bool isStarted = false;

        public TimeAndSalesViewModel(IQuoteService quoteService, ISymbolInfoService symbolInfoService)
        {
            this.quoteService = quoteService;
            this.symbolInfoService = symbolInfoService;
            ItemsSource = new ObservableCollection<TimeSalesData>();
            BindingOperations.EnableCollectionSynchronization(ItemsSource, uiThreadLockObject);
            quoteService.OnSubSecurityClear += QuoteService_OnSubSecurityClear;
        }

        /// <summary>
        /// Stop runs first and unsubscribes under the old Symbol, because the field still holds it.
        /// An unknown symbol returns with the old symbol and rows left in place. Otherwise the list
        /// is emptied, IsLoading makes the next data take the two-stage initial load, and Start
        /// subscribes under the new symbol.
        /// </summary>
        public void SetSymbol(string symbol)
        {
            Stop();
            if (symbolInfoService.GetSymbolInfo(symbol) == null)
            {
                return;
            }
            // Under the load's write lock, so a load still running for the old symbol finishes
            // before the reset and one queued behind it sees the new symbol.
            readerWriterLockSlim.EnterWriteLock();
            try
            {
                this.symbol = symbol;
                currentCount = 0;
                lock (uiThreadLockObject)
                    ItemsSource.Clear();
            }
            finally
            {
                readerWriterLockSlim.ExitWriteLock();
            }
            IsLoading = true;
            Start();
        }

        /// <summary>
        /// Does nothing when already started or when no symbol is set. The handler is attached
        /// before SubMatchList, so notifications that follow the subscription reach it.
        /// </summary>
        public void Start()
        {
            if (isStarted)
                return;
            if (!string.IsNullOrEmpty(Symbol))
            {
                isStarted = true;
                quoteService.OnMatchListData += QuoteService_OnMatchListData;
                quoteService.SubMatchList(Symbol, 0, 0);
                TimeAndSalesModule.Logger.Debug("TimeAndSalesViewModel Start() Sub Symbol = " + Symbol);
            }
        }

        /// <summary>
        /// Undoes Start using the current Symbol. SetSymbol calls it before the symbol changes, so
        /// the unsubscribe names the symbol that was subscribed.
        /// </summary>
        public void Stop()
        {
            if (!isStarted)
                return;
            if (!string.IsNullOrEmpty(Symbol))
            {
                isStarted = false;
                quoteService.OnMatchListData -= QuoteService_OnMatchListData;
                quoteService.UnSubMatchList(Symbol, 0, 0);
                TimeAndSalesModule.Logger.Debug("TimeAndSalesViewModel Stop() UnSub Symbol = " + Symbol);
            }
        }
        /// <summary>
        /// Teardown used by the view's Dispose: it stops the feed and detaches the clear handler
        /// attached in the constructor.
        /// </summary>
        public void Release()
        {
            Stop();
            quoteService.OnSubSecurityClear -= QuoteService_OnSubSecurityClear;
        }

        /// <summary>
        /// SetSymbol runs again for the same symbol, which clears and reloads the list after the
        /// feed resets.
        /// </summary>
        private void QuoteService_OnSubSecurityClear(string symbol)
        {
            if (symbol == Symbol)
            {
                SetSymbol(symbol);
            }
        }
        /// <summary>
        /// Runs for every notification from the quote service. Notifications for other symbols are
        /// ignored, and a count of zero only ends the loading state. The fetching runs on a task,
        /// so the notifier does not wait for it.
        /// </summary>
        private void QuoteService_OnMatchListData(string symbol, int startTime, int endTime, int count)
        {
            TimeAndSalesModule.Logger.Error("TimeAndSalesViewModel QuoteService_OnMatchListData()" 
                + "SubSymbol = " + Symbol
                + $", {nameof(symbol)} = {symbol}, {nameof(startTime)} = {startTime}, {nameof(endTime)} = {endTime}, {nameof(count)} = {count}"
                );
            if (symbol != Symbol)
                return;
            if (count == 0)
            {
                IsLoading = false;
                return;
            }
            Task.Run(() =>
            {
                // Read before the lock is taken, so it records whether the list was empty when
                // this task began. It raises Loaded after the first incremental batch.
                bool isNewAdd = ItemsSource.Count == 0;
                try
                {
                    readerWriterLockSlim.EnterWriteLock();
                    // The count only grows while there is a subscription; a count at or below what
                    // is already loaded has nothing new. An update queued before a symbol change is
                    // dropped.
                    if (symbol != Symbol || count <= currentCount)
                        return;

                    List<MatchListData> matchListDataList = null;

                    // A first batch of at most firstDataCount trades needs no split. Example:
                    // count 40 on a first load turns IsLoading off, the else branch fetches
                    // indices 0 to 39, and Loaded fires because the list was empty.
                    if (count <= firstDataCount)
                        IsLoading = false;
                    // Two-stage load. Example with count 250: indices 150 to 249 are fetched and
                    // appended, Loaded lets the view show them, then 0 to 149 are appended below.
                    // If the second stage finds a gap, the list is cleared; currentCount and
                    // IsLoading stay as they were, so the next notification starts over.
                    if (IsLoading)
                    {
                        matchListDataList = GetMatchListDataList(symbol, count - firstDataCount, count - 1);
                        if (matchListDataList == null)
                            return;
                        AddToItemsSource(matchListDataList);
                        if (Loaded != null)
                        {
                            Loaded(this);
                        }
                        matchListDataList = GetMatchListDataList(symbol, 0, count - firstDataCount - 1);
                        if (matchListDataList == null)
                        {
                            lock (uiThreadLockObject)
                                ItemsSource.Clear();
                            return;
                        }
                        AddToItemsSource(matchListDataList);
                        IsLoading = false;
                    }
                    else
                    {
                        // Fetches only the trades not yet shown. Example: currentCount 250 and
                        // count 253 fetch indices 250, 251 and 252.
                        matchListDataList = GetMatchListDataList(symbol, currentCount, count - 1);
                        if (matchListDataList == null)
                            return;
                        InsertToItemsSource(matchListDataList);
                        if (isNewAdd &&Loaded != null)
                        {
                            Loaded.Invoke(this);
                        }
                    }
                    // Reached only when the whole batch was loaded. Any early return leaves it
                    // unchanged, so the same range is fetched again on the next notification.
                    currentCount = count;
                }
                catch (Exception e)
                {
                    TimeAndSalesModule.Logger.Error("TimeAndSalesViewModel QuoteService_OnMatchListData()" + Environment.NewLine + e.StackTrace);
                }
                finally
                {
                    // The lock is entered inside the try, so an exception before it is held must
                    // not exit it. Early returns also pass through here.
                    if(readerWriterLockSlim.IsWriteLockHeld)
                        readerWriterLockSlim.ExitWriteLock();
                }
            });
        }
        /// <summary>
        /// Appends the batch below the existing rows, walking it from its last element so newer
        /// trades stay higher. Each new row links to the current last row as NextNode and is
        /// coloured by its own price against that newer trade's bid and ask: 1 when at or below the
        /// bid, 2 when at or above the ask, 0 between. PriceGroup copies the neighbour's value
        /// while the price repeats and flips between 0 and 1 when it changes. The first row in an
        /// empty list gets neither value here.
        /// </summary>
        private void AddToItemsSource(List<MatchListData> matchListDataList)
        {
            for (int i = matchListDataList.Count - 1; i >= 0; i--)
            {
                TimeSalesData timeSalesData = this.GetTimeSalesData(matchListDataList[i]);
                if (timeSalesData == null)
                    continue;
                if (ItemsSource.Count > 0)
                {
                    timeSalesData.NextNode = ItemsSource[ItemsSource.Count - 1];
                    timeSalesData.NextNode.PreviousNode = timeSalesData;
                    if (timeSalesData.NextNode.OriginalBid >= timeSalesData.OriginalPrice)
                        timeSalesData.PriceColor = 1;
                    else if (timeSalesData.NextNode.OriginalAsk <= timeSalesData.OriginalPrice)
                        timeSalesData.PriceColor = 2;
                    else
                        timeSalesData.PriceColor = 0;
                    if (timeSalesData.OriginalPrice == timeSalesData.NextNode.OriginalPrice)
                        timeSalesData.PriceGroup = timeSalesData.NextNode.PriceGroup;
                    else
                        timeSalesData.PriceGroup = timeSalesData.NextNode.PriceGroup == 1 ? 0 : 1;
                }
                lock (uiThreadLockObject)
                    ItemsSource.Add(timeSalesData);
            }
        }
        /// <summary>
        /// Inserts each trade at index 0 in feed order, so the batch's last trade ends up on top.
        /// The newest row's own colour stays as created until a later trade arrives and colours it.
        /// </summary>
        private void InsertToItemsSource(List<MatchListData> matchListDataList)
        {
            for (int i = 0; i < matchListDataList.Count; i++)
            {
                TimeSalesData timeSalesData = this.GetTimeSalesData(matchListDataList[i]);
                if (timeSalesData == null)
                    continue;
                if (ItemsSource.Count > 0)
                {
                    timeSalesData.PreviousNode = ItemsSource[0];
                    timeSalesData.PreviousNode.NextNode = timeSalesData;
                    // The previous trade is coloured by its price against the new trade's bid and
                    // ask, as appending colours each row against the following trade's.
                    if (timeSalesData.OriginalBid >= timeSalesData.PreviousNode.OriginalPrice)
                        timeSalesData.PreviousNode.PriceColor = 1;
                    else if (timeSalesData.OriginalAsk <= timeSalesData.PreviousNode.OriginalPrice)
                        timeSalesData.PreviousNode.PriceColor = 2;
                    else
                        timeSalesData.PreviousNode.PriceColor = 0;
                    if (timeSalesData.OriginalPrice == timeSalesData.PreviousNode.OriginalPrice)
                        timeSalesData.PriceGroup = timeSalesData.PreviousNode.PriceGroup;
                    else
                        timeSalesData.PriceGroup = timeSalesData.PreviousNode.PriceGroup == 1 ? 0 : 1;
                }
                lock (uiThreadLockObject)
                    ItemsSource.Insert(0, timeSalesData);
            }
        }

        /// <summary>
        /// Fetches indices startIndex to endIndex inclusive, and returns an empty list when
        /// startIndex is greater. It returns null as soon as any index has no data, so callers drop
        /// the batch and fetch the whole range again instead of loading a gap.
        /// </summary>
        private List<MatchListData> GetMatchListDataList(string symbol, int startIndex, int endIndex)
        {
            List<MatchListData> matchListDataList = new List<MatchListData>();
            for (int i = startIndex; i <= endIndex; i++)
            {
                MatchListData matchListData = quoteService.GetMatchListData(symbol, 0, 0, i);
                if (matchListData == null)
                    return null;
                matchListDataList.Add(matchListData);
            }
            return matchListDataList;
        }

        /// <summary>
        /// time packs hours, minutes and seconds as decimal digit pairs, so 93015 becomes 09:30:15.
        /// date is split into four, two and two digits joined by slashes. The parsed value is taken
        /// as UTC and converted to local time.
        /// </summary>
        private DateTime GetDateTime(int date, int time)
        {
            string timeString = $"{(time / 10000) % 100:00}:{(time / 100) % 100:00}:{(time / 1) % 100:00}";

            string dateString = date.ToString();
            dateString = dateString.Substring(0, 4) + '/' + dateString.Substring(4, 2) + '/' + dateString.Substring(6, 2);
            return DateTime.SpecifyKind(DateTime.Parse(dateString + ' ' + timeString), DateTimeKind.Utc).ToLocalTime();

            
        }

        /// <summary>
        /// Records with a non-positive date, time or price, or a quantity that is not above zero,
        /// are logged and skipped.
        /// </summary>
        private bool IsNotValidMatchListData(MatchListData matchListData)
        {
            bool isNotValid = matchListData.Date <= 0 || matchListData.FilledTime <= 0 || matchListData.TradingPrice <= 0 || !(matchListData.TradeQuantity > 0);
            if (isNotValid)
            {
                TimeAndSalesModule.Logger.Debug($"matchListData not valid. " + Utility.SerializableToJson(matchListData));
            }
            return isNotValid;
        }

        /// <summary>
        /// Returns null for an invalid record. Both list builders skip such rows, and currentCount
        /// still moves past them.
        /// </summary>
        private TimeSalesData GetTimeSalesData(MatchListData matchListData)
        {
            if (IsNotValidMatchListData(matchListData))
                return null;
            TimeSalesData timeSalesData = new TimeSalesData();
            timeSalesData.FilledDatetime = GetDateTime(matchListData.Date, matchListData.FilledTime);
            timeSalesData.Price = matchListData.TradingPriceString;
            timeSalesData.OriginalPrice = matchListData.TradingPrice;
            timeSalesData.OriginalAsk = matchListData.Ask;
            timeSalesData.OriginalBid = matchListData.Bid;
            timeSalesData.Qty = matchListData.TradeQuantity;
            timeSalesData.Symbol = matchListData.Symbol;
            return timeSalesData;
        }
    }
}
