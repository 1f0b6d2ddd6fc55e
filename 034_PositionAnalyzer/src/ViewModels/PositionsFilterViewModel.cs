/*
 * Keeps the option positions of one selected class and turns them into a list of checkable group
 * filters for a chart. Setting ClassTypeInfo, directly or through SetClassTypeInfo (which accepts
 * only options), rebuilds the symbol set, empties both position caches and queries real and
 * simulated positions. The order service's replies and pushes fill the two caches, and each change
 * restarts a 200 ms timer. When the timer fires, DoUpdateItemsSource groups the cached positions,
 * adds and removes filter items under a select-all parent on the captured UI context, and raises
 * ItemsSourceUpdate. Checking a filter or changing its vol shock raises CheckedUpdate, and
 * GetSymbolParameter then turns the checked groups into per-symbol query parameters.
 */
using Prism.Commands;
using PositionAnalyzer.DataStruct;
using PositionAnalyzer.Interface;
using PositionAnalyzer.Model;
using Predefine.Utilities;
using PositionAnalyzer.Utility;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Prism.Mvvm;
using System.Threading.Tasks;
using System.Windows;

namespace PositionAnalyzer.ViewModels
{
    public class PositionsFilterViewModel : BindableBase, IChartSymbolParameterProvider
    {
        private Guid guid = Guid.NewGuid();
        /// <summary>
        /// Check state given to the select-all item on the first rebuild that finds positions.
        /// </summary>
        private static readonly bool defaultSelected = true;
        /// <summary>
        /// True until that first populated rebuild has run.
        /// </summary>
        private bool isFisrt = true;
        /// <summary>
        /// Debounce timer whose callback is DoUpdateItemsSource, so the rebuild runs on a
        /// thread-pool thread, not on the UI thread.
        /// </summary>
        private readonly Timer delayTimer;
        private bool isLoading;
        /// <summary>
        /// One underlying per option series, filled by ProcessUnderlyingSymbol; read only when no
        /// filter is checked.
        /// </summary>
        private HashSet<string> m_arrUnderlyingSymbol = new HashSet<string>();
        /// <summary>
        /// Write-locked by the real-position handlers and for the whole rebuild; GetSymbolParameter
        /// reads under it, so a query never sees a half-built filter list.
        /// </summary>
        private readonly ReaderWriterLockSlim itemsSourceReaderWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Guards simPositionDictionary in the sim handlers and in the rebuild's reads;
        /// QueryPositions also empties both caches under it.
        /// </summary>
        private readonly ReaderWriterLockSlim positionReaderWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Context of the constructing thread; every ItemsSource change is sent to it
        /// synchronously, so the view model has to be built on the thread that owns the bound list.
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;
        /// <summary>
        /// Real positions: symbol, then position key, then cache. A symbol entry is dropped as a
        /// whole when a push reports that symbol flat.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, PositionCache>> positionDictionary = new Dictionary<string, Dictionary<string, PositionCache>>();
        /// <summary>
        /// Simulated positions, one per symbol; AddSimPosition never keeps an entry with zero
        /// quantity.
        /// </summary>
        private readonly Dictionary<string, PositionCache> simPositionDictionary = new Dictionary<string, PositionCache>();
        private ClassTypeInfo classTypeInfo;
        /// <summary>
        /// Group key to positions, replaced on each rebuild. The empty key never becomes a filter,
        /// but GetSymbolParameter reads its positions by symbol text.
        /// </summary>
        private Dictionary<string, List<PositionCache>> itemsSourcePositionMap = new Dictionary<string, List<PositionCache>>();
        /// <summary>
        /// Id of the latest position query; position events carrying it as txid are handled as a
        /// snapshot, all others as live pushes.
        /// </summary>
        private Guid queryId = Guid.Empty;
        private static readonly string thisName = nameof(PositionsFilterViewModel);
        /// <summary>
        /// True while a rebuild runs; it is set and raised from the timer thread.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        /// <summary>
        /// Select-all parent of every group filter; it is in ItemsSource only while it has
        /// children.
        /// </summary>
        private CheckItem TopCheckItem = new CheckItem(true) { IsThreeState = false };
        /// <summary>
        /// Display text of the select-all item; a group key equal to this text is never removed as
        /// stale.
        /// </summary>
        private static readonly string SelectAll = PositionAnalyzerModule.LanguageSupport.GetString("PositionAnalyzer.SelectAll");
        public ObservableCollection<CheckItem> ItemsSource { get; } = new ObservableCollection<CheckItem>();
        /// <summary>
        /// Group key to the filter item shown for it, kept in step with TopCheckItem.Child and
        /// ItemsSource.
        /// </summary>
        private readonly Dictionary<string, CheckItem> itemsSourceMap = new Dictionary<string, CheckItem>();
        /// <summary>
        /// Symbols of the current class plus one underlying; positions for any other symbol are
        /// ignored by every handler.
        /// </summary>
        private readonly HashSet<string> querySymbolHashSet = new HashSet<string>();
        public ClassTypeInfo ClassTypeInfo
        {
            get { return classTypeInfo; }
            set
            {
                // Choosing a class with the same Code again does nothing, so caches and queries
                // are not reset; a change to or from null always proceeds.
                if (classTypeInfo != null && value != null)
                {
                    if (classTypeInfo.Code == value.Code)
                        return;
                }
                classTypeInfo = value;
                querySymbolHashSet.Clear();

                if (classTypeInfo != null)
                {
                    decimal tickSize = decimal.Zero;
                    bool underlyingAdded = false;
                    foreach (var symbolInfo in classTypeInfo.SymbolInfoHashSet)
                    {
                        // Only the first symbol's underlying is added to the query set.
                        if (!underlyingAdded)
                        {
                            querySymbolHashSet.Add(TCoreAPI.Util.GetUnderlying(symbolInfo.Symbol));
                            underlyingAdded = true;
                        }

                        if (!querySymbolHashSet.Contains(symbolInfo.Symbol))
                            querySymbolHashSet.Add(symbolInfo.Symbol);

                        // The tick size comes from the first symbol whose underlying reports a
                        // nonzero value; if none does, it stays zero.
                        if (tickSize == decimal.Zero)
                            tickSize = symbolInfoService.GetTickSize(symbolInfoService.GetUnderlying(symbolInfo.Symbol));
                    }

                    TickSize = tickSize;
                    // Counts decimal places by dividing by ten until the tick size is a whole
                    // multiple: for 0.05, 0.05 % 1 and 0.05 % 0.1 are nonzero and 0.05 % 0.01 is
                    // zero, giving 2; a zero tick size gives 0.
                    int i = 0;
                    decimal dec = decimal.One;
                    while (true)
                    {
                        if (tickSize % dec == decimal.Zero)
                            break;
                        dec /= new decimal(10);
                        i++;
                    }
                    TickSizeDecimals = i;
                }

                // Also runs when the class is set to null; the query set is then empty, so
                // QueryPositions just empties the list.
                QueryPositions();

                if (value != null)
                {
                    IsInSession = CheckInSession(value);

                    ProcessUnderlyingSymbol(value);
                }

                RaisePropertyChanged(() => ClassTypeInfo);
            }
        }

        /// <summary>
        /// Collects one underlying per option series: the series prefix is the symbol text before
        /// ".C." or ".P.", and the underlying is added the first time a prefix is seen. Symbols are
        /// expected to contain one of those markers, since the prefix is cut at the found index.
        /// </summary>
        private void ProcessUnderlyingSymbol(ClassTypeInfo classTypeInfo)
        {
            HashSet<string> seriesPrefixes = new HashSet<string>();
            m_arrUnderlyingSymbol.Clear();
            foreach (var v in classTypeInfo.SymbolInfoHashSet)
            {
                int iIndex = v.Symbol.Length;
                iIndex = v.Symbol.IndexOf(".C.");
                if (iIndex == -1)
                {
                    iIndex = v.Symbol.IndexOf(".P.");
                }

                string seriesPrefix = v.Symbol.Substring(0, iIndex);
                if (!seriesPrefixes.Contains(seriesPrefix))
                {
                    m_arrUnderlyingSymbol.Add(TCoreAPI.Util.GetUnderlying(v.Symbol));
                    seriesPrefixes.Add(seriesPrefix);
                }
            }
        }
        private bool isInSession;
        private readonly IOrderService orderService;
        private readonly ISymbolInfoService symbolInfoService;
        private readonly BrabeZoSessionService tradingSessionService;
        /// <summary>
        /// Set from the first symbol's trading session each time a non-null class is chosen.
        /// </summary>
        public bool IsInSession
        {
            get { return isInSession; }
            set
            {
                if (isInSession == value)
                    return;
                isInSession = value;
                RaisePropertyChanged(() => IsInSession);
            }
        }

        /// <summary>
        /// Chooses which caches feed the filter list; PositionAndSIMs and PositionVsSIMs collect
        /// the same positions in the rebuild.
        /// </summary>
        private DisplayTypeEnum displayType = DisplayTypeEnum.PositionAndSIMs;
        public DisplayTypeEnum DisplayType
        {
            get { return displayType; }
            set
            {
                if (displayType == value)
                    return;

                displayType = value;
                UpdateItemsSource();

                RaisePropertyChanged(() => DisplayType);
                // CheckedUpdate fires at once, before the debounced rebuild has run, so listeners
                // still see the previous filter list.
                if (CheckedUpdate != null)
                {
                    CheckedUpdate(this);
                }
            }
        }

        /// <summary>
        /// Grouping that GroupHelperFactory applies to positions; changing it rebuilds the filters
        /// but raises no CheckedUpdate.
        /// </summary>
        private FiltersGroupTypeEnum filtersGroupType = FiltersGroupTypeEnum.SymbolMonth;
        public FiltersGroupTypeEnum FiltersGroupType
        {
            get { return filtersGroupType; }
            set
            {
                if (filtersGroupType == value)
                    return;

                filtersGroupType = value;
                UpdateItemsSource();

                RaisePropertyChanged(() => FiltersGroupType);
            }
        }
        /// <summary>
        /// Set together with TickSizeDecimals when a non-null class is chosen; both keep their last
        /// values when the class becomes null.
        /// </summary>
        public decimal TickSize { get; private set; }
        public int TickSizeDecimals { get; private set; }
        /// <summary>
        /// Raised after each rebuild, and synchronously when the list is emptied for a class
        /// without symbols.
        /// </summary>
        public event Action<IChartSymbolParameterProvider> ItemsSourceUpdate;
        /// <summary>
        /// Raised when the display type changes or a group filter's check state or vol shock
        /// changes.
        /// </summary>
        public event Action<IChartSymbolParameterProvider> CheckedUpdate;
        public PositionsFilterViewModel(IOrderService orderService, ISymbolInfoService symbolInfoService
            , BrabeZoSessionService tradingSessionService)
        {
            synchronizationContext = SynchronizationContext.Current;

            this.symbolInfoService = symbolInfoService;

            this.orderService = orderService;
            this.orderService.OnPosition += OrderService_OnPosition;//持仓推送
            this.orderService.OnSimPosition += OrderService_OnSimPosition;//模拟持仓推送

            this.orderService.OnQuerySimPosition += OrderService_OnQuerySimPosition;
            this.orderService.OnPositionRemove += OrderService_OnPositionRemove;


            this.tradingSessionService = tradingSessionService;

            // Hooks every item added to ItemsSource, so check and vol-shock changes on filters
            // reach ItemsSource_PropertyChanged.
            ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
            TopCheckItem.Display = SelectAll;
            // Created with no due time or period, so it fires only after UpdateItemsSource arms
            // it.
            delayTimer = new Timer(DoUpdateItemsSource);
        }

        /// <summary>
        /// Uses only the first symbol in the set; an empty set counts as in session.
        /// </summary>
        private bool CheckInSession(ClassTypeInfo classTypeInfo)
        {
            foreach (var info in classTypeInfo.SymbolInfoHashSet)
            {
                return tradingSessionService.GetTradingSession(info.Symbol).InSession(DateTime.Now);
            }
            return true;
        }

        /// <summary>
        /// Handles a full sim-position snapshot on a thread-pool task. An empty snapshot empties
        /// the sim cache; otherwise each position is parsed, kept only if its variety equals the
        /// current class Code, and merged. Cached positions that are absent from a non-empty
        /// snapshot stay cached.
        /// </summary>
        private void OrderService_OnQuerySimPosition(List<SimPosition> simPositionList)
        {
            if (ClassTypeInfo == null)
                return;

            Task.Run(() =>
            {
                positionReaderWriterLockSlim.WriteThreadSafe(() =>
                {
                    // Nothing changes when both are empty, so no rebuild is scheduled.
                    if (simPositionDictionary.Count == 0 && simPositionList.Count == 0)
                        return;

                    bool isUpdate = false;
                    if (simPositionList.Count == 0)
                    {
                        simPositionDictionary.Clear();

                        isUpdate = true;
                    }
                    else
                    {
                        foreach (var position in simPositionList)
                        {
                            TCoreSymbolInfo info = GlobalFunction.ParseTCoreSymbol(position.Symbol);
                            if (info == null)
                                continue;

                            if (ClassTypeInfo.Code != info.Variety)
                                continue;

                            if (AddSimPosition(position))
                                isUpdate = true;
                        }
                    }

                    // Only re-arms the debounce timer; the rebuild itself runs later and takes the
                    // locks on its own.
                    if (isUpdate)
                        UpdateItemsSource();

                });
            });

        }

        /// <summary>
        /// Single sim-position push, merged under the sim lock; a rebuild is scheduled only when
        /// the cache changed. isLast is not used.
        /// </summary>
        private void OrderService_OnSimPosition(SimPosition simPosition, bool isLast)
        {
            Task.Run(() =>
            {
                bool update = false;

                positionReaderWriterLockSlim.WriteThreadSafe(() =>
                {
                    update = AddSimPosition(simPosition);
                });

                if (update)
                    UpdateItemsSource();
            });
        }

        /// <summary>
        /// Merges one sim position and reports whether the cache changed; callers hold the sim
        /// write lock. Zero quantity removes an existing entry, a different quantity is copied onto
        /// the cached one, and a new nonzero position is cached with IsSim set. A zero quantity for
        /// an unknown symbol, or an unchanged quantity, changes nothing.
        /// </summary>
        private bool AddSimPosition(SimPosition simPosition)
        {
            if (!querySymbolHashSet.Contains(simPosition.Symbol))
                return false;

            bool update = false;

            if (simPositionDictionary.ContainsKey(simPosition.Symbol))
            {
                if (simPosition.Quantity == 0)
                {
                    simPositionDictionary.Remove(simPosition.Symbol);

                    update = true;
                }
                else if (simPositionDictionary[simPosition.Symbol].Quantity != simPosition.Quantity)
                {
                    simPositionDictionary[simPosition.Symbol].Quantity = simPosition.Quantity;

                    update = true;
                }
            }
            else
            {
                if (simPosition.Quantity != 0)
                {
                    PositionCache position = GetPositionCache(simPosition);
                    position.IsSim = true;
                    simPositionDictionary[simPosition.Symbol] = position;

                    update = true;
                }
            }

            return update;
        }

        /// <summary>
        /// Keeps PropertyChanged subscriptions in step with the list: removed items are unhooked,
        /// added ones hooked. A Reset raised by Clear carries no OldItems, so cleared items are not
        /// unhooked here.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    if (item is INotifyPropertyChanged nc)
                    {
                        nc.PropertyChanged -= ItemsSource_PropertyChanged;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    if (item is INotifyPropertyChanged nc)
                    {
                        nc.PropertyChanged += ItemsSource_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Only options classes are accepted; any other type leaves the current class and its
        /// filters as they were.
        /// </summary>
        public void SetClassTypeInfo(ClassTypeInfo classTypeInfo)
        {
            if (classTypeInfo.SymbolType != SymbolType.Options)
                return;
            ClassTypeInfo = classTypeInfo;
        }

        //查询仓位
        private void QueryPositions()
        {
            // Caches are emptied before querying so positions from the previous class do not mix
            // in; emptying them rebuilds the list, since a class with none gets no reply.
            bool cleared = false;
            // The sim lock is the one taken here for both caches.
            positionReaderWriterLockSlim.WriteThreadSafe(() =>
            {
                cleared = positionDictionary.Count != 0 || simPositionDictionary.Count != 0;
                positionDictionary.Clear();
                simPositionDictionary.Clear();
            });

            // A null class, or one without symbols, leaves nothing to query, so the list is
            // emptied at once and listeners are told synchronously.
            if (querySymbolHashSet.Count == 0)
            {
                itemsSourceMap.Clear();
                synchronizationContext.Send(_ =>
                {
                    ItemsSource.Clear();
                }, null);

                if (ItemsSourceUpdate != null)
                {
                    ItemsSourceUpdate(this);
                }

                return;
            }

            if (cleared)
                UpdateItemsSource();

            // The query runs on a thread-pool task; the new queryId is set there before querying,
            // so replies to it can be told apart from pushes.
            Task.Run(() =>
            {
                queryId = Guid.NewGuid();
                orderService.QueryPosition(string.Empty, string.Empty, string.Empty, querySymbolHashSet, queryId.ToString());//这个是查询仓位的函数
                orderService.QuerySimPosition();
            });
        }

        /// <summary>
        /// Removes real positions by symbol, across all position keys; exchange, broker and account
        /// are not checked. A null list empties the whole real cache, and any exception is logged
        /// as a warning.
        /// </summary>
        private void OrderService_OnPositionRemove(string exchange, string brokerId, string accountId, List<string> symbols)
        {
            bool update = false;

            itemsSourceReaderWriterLockSlim.WriteThreadSafe(() =>
            {
                try
                {
                    if (symbols == null)
                    {
                        positionDictionary.Clear();
                        update = true;
                    }
                    else
                    {
                        for (int i = 0; i < symbols.Count; i++)
                        {
                            if (positionDictionary.ContainsKey(symbols[i]))
                            {
                                positionDictionary.Remove(symbols[i]);
                                update = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    PositionAnalyzerModule.Logger.Warn($"{nameof(PositionsFilterViewModel)} {nameof(OrderService_OnPositionRemove)}() " + Environment.NewLine + ex.StackTrace);
                }
            });

            if (update)
                UpdateItemsSource();
        }

        /// <summary>
        /// Real-position handler. Replies to the current query (txid equal to queryId) overwrite
        /// cache entries without comparing and schedule one rebuild, on the last reply; flat
        /// positions in a reply are skipped, not removed. Any other event is a live push that
        /// removes, adds or updates an entry and rebuilds only if something changed.
        /// </summary>
        private void OrderService_OnPosition(Position position, string txid, bool isLast)
        {
            if (!querySymbolHashSet.Contains(position.Symbol))
                return;

            bool update = false;

            if (txid == queryId.ToString())
            {
                itemsSourceReaderWriterLockSlim.WriteThreadSafe(() =>
                {
                    if (position.SumLongQty != 0 || position.SumShortQty != 0)
                    {
                        if (!positionDictionary.ContainsKey(position.Symbol))
                            positionDictionary.Add(position.Symbol, new Dictionary<string, PositionCache>());
                        positionDictionary[position.Symbol][position.Key] = GetPositionCache(position);
                    }
                });

                if (isLast)
                {
                    update = true;
                }
            }
            else
            {
                itemsSourceReaderWriterLockSlim.WriteThreadSafe(() =>
                {
                    // A flat push drops every key cached under that symbol, not just this
                    // position's key.
                    if (position.SumLongQty == 0 && position.SumShortQty == 0)
                    {
                        if (positionDictionary.ContainsKey(position.Symbol))
                        {
                            positionDictionary.Remove(position.Symbol);
                            update = true;
                            return;
                        }
                    }
                    else
                    {
                        if (!positionDictionary.ContainsKey(position.Symbol))
                        {
                            positionDictionary.Add(position.Symbol, new Dictionary<string, PositionCache>());
                            update = true;
                        }

                        // A new key is cached with its current quantity, so the quantity check
                        // below then finds it equal.
                        if (!positionDictionary[position.Symbol].ContainsKey(position.Key))
                        {
                            positionDictionary[position.Symbol].Add(position.Key, GetPositionCache(position));
                            update = true;
                        }

                        if (positionDictionary[position.Symbol][position.Key].Quantity != position.Quantity)
                        {
                            positionDictionary[position.Symbol][position.Key].Quantity = position.Quantity;
                            update = true;
                        }
                    }
                });
            }

            if (update)
                UpdateItemsSource();
        }

        /// <summary>
        /// Copies a position's key, symbol and quantities into a new cache entry; IsSim is not set
        /// here, AddSimPosition sets it for sim entries.
        /// </summary>
        private PositionCache GetPositionCache(Position position)
        {
            return new PositionCache()
            {
                Key = position.Key,
                Symbol = position.Symbol,
                Quantity = position.Quantity,
                LongQuantity = position.SumLongQty,
                ShortQuantity = position.SumShortQty
            };
        }

        //更新数据
        private void UpdateItemsSource(bool update = true)
        {
            // Stopping and re-arming makes this a debounce: pushes at 0, 50 and 120 ms give a
            // single DoUpdateItemsSource at 320 ms. Period -1 means it fires once.
            delayTimer.Change(-1, -1);
            delayTimer.Change(200, -1);
        } 

        private void DoUpdateItemsSource(object state)
        {
            // Stops the timer in case it was re-armed between firing and this callback.
            delayTimer.Change(-1, -1);

            try
            {
                // Held for the whole rebuild, including the synchronous Sends to the UI context,
                // so readers in GetSymbolParameter wait until the list is consistent.
                itemsSourceReaderWriterLockSlim.EnterWriteLock();
                IsLoading = true;

                // With both caches empty, only the map and the visible list are cleared.
                if (positionDictionary.Count == 0 && simPositionDictionary.Count == 0)
                {
                    itemsSourceMap.Clear();

                    synchronizationContext.Send(_ =>
                    {
                        ItemsSource.Clear();
                    }, null);
                }
                else
                {
                    PositionAnalyzerModule.Logger.Debug($"{thisName} DoUpdateItemsSource() positionDictionary.Count = {positionDictionary.Count.ToString()}, simPositionDictionary.Count = {simPositionDictionary.Count}");

                    List<PositionCache> positionList = new List<PositionCache>();
                    // Positions to group, chosen by display type; sim values are copied under the
                    // sim read lock, while real ones rely on the write lock already held.
                    switch (displayType)
                    {
                        case DisplayTypeEnum.PositionsOnly:
                            {
                                foreach (var position in positionDictionary.Values)
                                    positionList.AddRange(position.Values);
                            }
                            break;
                        case DisplayTypeEnum.PositionAndSIMs:
                            {
                                foreach (var position in positionDictionary.Values)
                                    positionList.AddRange(position.Values);
                                positionReaderWriterLockSlim.ReadThreadSafe(() => positionList.AddRange(simPositionDictionary.Values));
                            }
                            break;
                        case DisplayTypeEnum.SIMsOnly:
                            {
                                positionReaderWriterLockSlim.ReadThreadSafe(() => positionList.AddRange(simPositionDictionary.Values));
                            }
                            break;
                        case DisplayTypeEnum.PositionVsSIMs:
                            {
                                foreach (var position in positionDictionary.Values)
                                    positionList.AddRange(position.Values);
                                positionReaderWriterLockSlim.ReadThreadSafe(() => positionList.AddRange(simPositionDictionary.Values));
                            }
                            break;
                    }

                    // The grouping is rebuilt from scratch on every rebuild and replaces the
                    // previous map.
                    itemsSourcePositionMap = GroupHelperFactory.GetFilter(symbolInfoService, FiltersGroupType).GetGrouping(positionList);

                    //删除不存在的过滤数据
                    HashSet<string> temp = new HashSet<string>();
                    // Stale filters: each key no longer produced by the grouping is released,
                    // detached from the select-all item and removed from the list. Keys are
                    // gathered in temp and dropped from the map after the loop, since the map
                    // cannot change while it is enumerated.
                    foreach (var item in itemsSourceMap)
                    {
                        string key = item.Key;
                        if (key == SelectAll)
                            continue;
                        if (!itemsSourcePositionMap.ContainsKey(key))
                        {
                            item.Value.Release();
                            TopCheckItem.Child.Remove(item.Value);

                            temp.Add(key);
                            synchronizationContext.Send(_ =>
                            {
                                ItemsSource.Remove(item.Value);
                            }, null);
                        }
                    }
                    foreach (var v in temp)
                    {
                        itemsSourceMap.Remove(v);
                    }
                    // The select-all item leaves the list once it has no children.
                    if (TopCheckItem.Child.Count == 0)
                    {
                        synchronizationContext.Send(_ =>
                        {
                            ItemsSource.Remove(TopCheckItem);
                        }, null);
                    }

                    PositionAnalyzerModule.Logger.Debug($"{thisName} DoUpdateItemsSource() itemsSourcePositionMap.Count = {itemsSourcePositionMap.Count}");

                    if (itemsSourcePositionMap.Count != 0)
                    {
                        foreach (var v in itemsSourcePositionMap.Keys)
                        {
                            string key = v;
                            if (!itemsSourceMap.ContainsKey(key))
                            {
                                // The empty key gets no filter; its positions are read only by
                                // GetSymbolParameter.
                                if (key == "")
                                {
                                    continue;
                                }
                                // Each new filter starts with no vol shock and becomes a child of
                                // the select-all item.
                                var filter = new VolShocksFiltersModel(TopCheckItem, false);
                                filter.Display = key;
                                filter.GroupingKey = key;
                                filter.VolShocks = 0;

                                TopCheckItem.Child.Add(filter);
                                itemsSourceMap.Add(key, filter);
                                // The select-all item is added ahead of the first filter that
                                // appears.
                                if (!ItemsSource.Contains(TopCheckItem))
                                {
                                    synchronizationContext.Send(_ =>
                                    {
                                        ItemsSource.Add(TopCheckItem);
                                    }, null);
                                }

                                //这里添加
                                bool result = false;
                                // Sorted insert by culture-sensitive Display comparison, skipping
                                // the select-all item: with "A" and "C" listed, "B" goes in front
                                // of "C"; a key greater than all others is appended.
                                foreach (var item in ItemsSource)
                                {
                                    if (item != TopCheckItem)
                                    {
                                        if (filter.Display.CompareTo(item.Display) < 0)
                                        {
                                            synchronizationContext.Send(_ =>
                                            {
                                                ItemsSource.Insert(ItemsSource.IndexOf(item), filter);
                                            }, null);

                                            result = true;
                                            break;
                                        }
                                    }
                                }
                                if (!result)
                                {
                                    synchronizationContext.Send(_ =>
                                    {
                                        ItemsSource.Add(filter);
                                    }, null);
                                }
                            }
                        }
                    }

                    // Only the first populated rebuild applies the default check state; later
                    // rebuilds leave the user's choices as they are.
                    if (isFisrt)
                    {
                        isFisrt = false;
                        TopCheckItem.IsChecked = defaultSelected;
                    }
                }

                IsLoading = false;

                // Raised on a separate task, so listeners do not run on the timer thread while it
                // still holds the write lock; GetSymbolParameter takes the read lock of that same
                // lock.
                if (ItemsSourceUpdate != null)
                {
                    Task.Run(() =>
                    {
                        ItemsSourceUpdate(this);
                    });

                }
            }
            catch (Exception ex)
            {
                PositionAnalyzerModule.Logger.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                // Exits only if the lock is held, so a failure before or inside EnterWriteLock
                // does not raise a second exception here.
                if (itemsSourceReaderWriterLockSlim.IsWriteLockHeld)
                    itemsSourceReaderWriterLockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Forwards only VolShocks and IsChecked changes of group filters as CheckedUpdate; the
        /// select-all item is a plain CheckItem, so its own changes are not forwarded.
        /// </summary>
        private void ItemsSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (CheckedUpdate != null)
            {
                if (sender is VolShocksFiltersModel)
                {
                    if (e.PropertyName == "VolShocks" || e.PropertyName == "IsChecked")
                        CheckedUpdate(this);
                }
            }
        }

        /// <summary>
        /// Detaches from the order service and disposes the timer, so pushes no longer reach this
        /// instance and no rebuild is pending.
        /// </summary>
        public void Release()
        {
            orderService.OnPosition -= OrderService_OnPosition;
            orderService.OnSimPosition -= OrderService_OnSimPosition;
            orderService.OnQuerySimPosition -= OrderService_OnQuerySimPosition;
            orderService.OnPositionRemove -= OrderService_OnPositionRemove;

            delayTimer.Dispose();
        }

        /// <summary>
        /// 传出的参数
        /// </summary>
        /// <param name="volShocksFiltersModel"></param>
        /// <returns></returns>
        public Tuple<ClassTypeInfo, string> GetSymbolParameter(VolShocksFiltersModel volShocksFiltersModel)
        {
            // Pairs the current class with the filter's group key.
            return System.Tuple.Create(ClassTypeInfo, volShocksFiltersModel.GroupingKey);
        }

        /// <summary>
        /// Builds, on a thread-pool task and under the read lock, a new map from symbol to
        /// parameters for the checked group filters.
        /// </summary>
        public Task<Dictionary<string, List<QuerySymbolParameters>>> GetSymbolParameter()
        {
            return Task.Run(() =>
            {
                Dictionary<string, List<QuerySymbolParameters>> mapResult = new Dictionary<string, List<QuerySymbolParameters>>();
                itemsSourceReaderWriterLockSlim.ReadThreadSafe(() =>
                {
                    for (int i = 0; i < ItemsSource.Count; i++)
                    {
                        // Only filters whose check state is true and whose group still exists
                        // contribute; null and false are skipped.
                        if (ItemsSource[i] is VolShocksFiltersModel model)
                        {
                            if (ItemsSource[i].IsChecked == null)
                                continue;
                            if (ItemsSource[i].IsChecked == false)
                                continue;
                            if (!itemsSourcePositionMap.ContainsKey(model.GroupingKey))
                                continue;

                            //确保论文仓位加进去
                            if (itemsSourcePositionMap.ContainsKey(""))
                            {
                                // From the empty-key group, the first position whose symbol
                                // contains ".S." or this group's key is added, then the search
                                // stops, so at most one such position is added per checked filter.
                                for(int m = 0; m < itemsSourcePositionMap[""].Count; m++)
                                {
                                    PositionCache positionCache = itemsSourcePositionMap[""][m];
                                    if (positionCache.Symbol.Contains(".S.") || positionCache.Symbol.Contains(model.GroupingKey))
                                    {
                                        var data = new QuerySymbolParameters();
                                        data.Symbol = positionCache.Symbol;
                                        data.Quantity = positionCache.Quantity;
                                        data.IsSims = positionCache.IsSim;

                                        if (!mapResult.ContainsKey(positionCache.Symbol))
                                            mapResult.Add(positionCache.Symbol, new List<QuerySymbolParameters>());
                                        mapResult[positionCache.Symbol].Add(data);

                                        break;
                                    }
                                }
                            }

                            // Each position in the group gets one entry with no shock set; a
                            // nonzero VolShocks adds two more, so VolShocks 5 gives three entries
                            // for the symbol: unshocked, +5 and -5.
                            var positionList = itemsSourcePositionMap[model.GroupingKey];
                            for (int m = 0; m < positionList.Count; m++)
                            {
                                var positionCache = positionList[m];

                                if (!mapResult.ContainsKey(positionCache.Symbol))
                                    mapResult.Add(positionCache.Symbol, new List<QuerySymbolParameters>());

                                var data = new QuerySymbolParameters();
                                data.Symbol = positionCache.Symbol;
                                data.Quantity = positionCache.Quantity;
                                data.IsSims = positionCache.IsSim;
                                mapResult[positionCache.Symbol].Add(data);

                                if (model.VolShocks != 0)
                                {
                                    //IV + n
                                    data = new QuerySymbolParameters();
                                    data.VolShock = model.VolShocks;
                                    data.Symbol = positionCache.Symbol;
                                    data.Quantity = positionCache.Quantity;
                                    data.IsSims = positionCache.IsSim;
                                    mapResult[positionCache.Symbol].Add(data);

                                    //IV - n
                                    data = new QuerySymbolParameters();
                                    data.VolShock = -model.VolShocks;
                                    data.Symbol = positionCache.Symbol;
                                    data.Quantity = positionCache.Quantity;
                                    data.IsSims = positionCache.IsSim;
                                    mapResult[positionCache.Symbol].Add(data);
                                }
                            }
                        }
                    }
                    // When nothing was added, positions in the empty-key group whose symbol is one
                    // of the series underlyings are returned instead.
                    if (mapResult.Count == 0)
                    {
                        //没勾选，但是绘图需要知道标的仓位，这样写，任何时候都可以绘制
                        if (itemsSourcePositionMap.ContainsKey(""))
                        {
                            foreach (var v in itemsSourcePositionMap[""])
                            {
                                if (m_arrUnderlyingSymbol.Contains(v.Symbol))
                                {
                                    var data = new QuerySymbolParameters();
                                    data.Symbol = v.Symbol;
                                    data.Quantity = v.Quantity;
                                    data.IsSims = v.IsSim;

                                    if (!mapResult.ContainsKey(v.Symbol))
                                        mapResult.Add(v.Symbol, new List<QuerySymbolParameters>());
                                    mapResult[v.Symbol].Add(data);
                                }
                            }
                        }
                    }
                });
                // The map is filled inside the read lock and returned after the lock is released.
                return mapResult;
            });
        }
    }
}
