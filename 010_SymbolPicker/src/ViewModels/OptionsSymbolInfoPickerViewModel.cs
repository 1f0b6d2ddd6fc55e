/*
 * For the options class in ClassInfo, builds one row of call cells and one row of put cells per
 * month, aligned on a shared sorted strike column. Built grids go into a static two-level cache
 * keyed by exchange code, then class code, which every instance shares. Entries are weak
 * references guarded by one static ReaderWriterLockSlim. InitializeItemsSource clears the three
 * bound collections and reuses a live cached tuple if one exists. Otherwise it builds, stores and
 * publishes a new one. Each bound collection has its own lock registered for WPF synchronization.
 * A symbol update empties the whole cache and rebuilds.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Collections.Concurrent;
using System.Windows.Data;
using System.Threading;

namespace SymbolPicker.ViewModels
{
    class OptionsSymbolInfoPickerViewModel : SymbolInfoPickerBaseViewModel
    {
        public OptionsSymbolInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
            // No ClassInfo exists yet, and nothing loads until one is assigned, so the view starts
            // in the loading state.
            IsLoading = true;

            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(CallItemsSource, callUiThreadLockObject);
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(StrikeItemsSource, strikeUiThreadLockObject);
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(PutItemsSource, putUiThreadLockObject);
        }

        public ObservableCollection<Month2DArrayViewItemModel> CallItemsSource { get; } = new ObservableCollection<Month2DArrayViewItemModel>();
        public ObservableCollection<DataStruct.StrikeItem> StrikeItemsSource { get; } = new ObservableCollection<DataStruct.StrikeItem>();
        public ObservableCollection<Month2DArrayViewItemModel> PutItemsSource { get; } = new ObservableCollection<Month2DArrayViewItemModel>();

        readonly object callUiThreadLockObject = new object();
        readonly object strikeUiThreadLockObject = new object();
        readonly object putUiThreadLockObject = new object();

        /// <summary>
        /// The tuple holds the call month rows, the strike column and the put month rows. Weak
        /// references let the garbage collector reclaim a grid once no view holds it. Instances
        /// showing the same class reuse the same cell objects.
        /// </summary>
        static Dictionary<string, Dictionary<string, WeakReference<Tuple<List<Month2DArrayViewItemModel>, List<DataStruct.StrikeItem>, List<Month2DArrayViewItemModel>>>>> WeakReferenceDictionary { get; } = new Dictionary<string, Dictionary<string, WeakReference<Tuple<List<Month2DArrayViewItemModel>, List<DataStruct.StrikeItem>, List<Month2DArrayViewItemModel>>>>>();

        static ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();

        protected override void InitializeItemsSource()
        {
            IsReady = false;
            lock (callUiThreadLockObject) CallItemsSource.Clear();
            lock (strikeUiThreadLockObject) StrikeItemsSource.Clear();
            lock (putUiThreadLockObject) PutItemsSource.Clear();

            // With no class selected, the collections stay empty, IsReady stays false and
            // IsLoading is left as it was.
            if (ClassInfo == null)
            {
                return;
            }
            IsLoading = true;


            bool hasTarget = false;

            Tuple<List<Month2DArrayViewItemModel>, List<DataStruct.StrikeItem>, List<Month2DArrayViewItemModel>> current = null;
            try
            {
                // A write lock is needed because missing levels are added. An empty weak-reference
                // slot is created so OnQuerySymbolInfos can store into it without checking.
                readerWriterLockSlim.EnterWriteLock();
                if (!WeakReferenceDictionary.ContainsKey(ClassInfo.ExchangeInfo.Code))
                {
                    WeakReferenceDictionary.Add(ClassInfo.ExchangeInfo.Code, new Dictionary<string, WeakReference<Tuple<List<Month2DArrayViewItemModel>, List<DataStruct.StrikeItem>, List<Month2DArrayViewItemModel>>>>());
                }
                if (!WeakReferenceDictionary[ClassInfo.ExchangeInfo.Code].ContainsKey(ClassInfo.Code))
                {
                    WeakReferenceDictionary[ClassInfo.ExchangeInfo.Code].Add(ClassInfo.Code, new WeakReference<Tuple<List<Month2DArrayViewItemModel>, List<DataStruct.StrikeItem>, List<Month2DArrayViewItemModel>>>(null));
                }
                hasTarget = WeakReferenceDictionary[ClassInfo.ExchangeInfo.Code][ClassInfo.Code].TryGetTarget(out current);
            }
            finally
            {
                readerWriterLockSlim.ExitWriteLock();
            }


            // A live cached grid is published directly; a miss or a collected target triggers a
            // fresh build.
            if (hasTarget && current != null)
            {
                InitializeItemsSource(current);
                return;
            }

            OnQuerySymbolInfos(ClassInfo);
        }

        void OnQuerySymbolInfos(ClassTypeInfo classTypeInfo)
        {
            var newResult = MakeSymbolItemsSource(classTypeInfo);

            try
            {
                readerWriterLockSlim.EnterWriteLock();
                // Stores into the slot created in InitializeItemsSource for the current
                // ClassInfo's exchange code and class code.
                WeakReferenceDictionary[ClassInfo.ExchangeInfo.Code][ClassInfo.Code].SetTarget(newResult);
            }
            finally
            {
                readerWriterLockSlim.ExitWriteLock();
            }


            InitializeItemsSource(newResult);

        }

        Tuple<List<Month2DArrayViewItemModel>, List<DataStruct.StrikeItem>, List<Month2DArrayViewItemModel>> MakeSymbolItemsSource(ClassTypeInfo classTypeInfo)
        {
            var result = Tuple.Create(new List<Month2DArrayViewItemModel>(), new List<DataStruct.StrikeItem>(), new List<Month2DArrayViewItemModel>());

            // The work runs on a pool thread, but Wait blocks the caller until it finishes, so
            // result is complete on return. An exception from the work surfaces from Wait as an
            // AggregateException.
            Task.Run(() =>
            {
                var tempDictionary = new Dictionary<string, Dictionary<string, Dictionary<CallPutTypeEnum, OptionSymbolInfo>>>();
                // The strike column comes from ClassInfo.StrikeList, sorted through
                // StrikeItem.Compare. The same StrikeItem objects are shared by every month.
                var StrikeitemsSource = new List<DataStruct.StrikeItem>(ClassInfo.StrikeList.Count);
                foreach (var strikeString in ClassInfo.StrikeList)
                {
                    StrikeitemsSource.Add(new DataStruct.StrikeItem(strikeString));
                }
                StrikeitemsSource.Sort((x, y) => x.Compare(x, y));

                result.Item2.AddRange(StrikeitemsSource);
                var hotMonthHashset = new HashSet<string>();

                foreach (var item in classTypeInfo.SymbolInfoHashSet)
                {
                    // Only option symbols with a defined call/put type are placed. For a given
                    // month, strike and type, the first symbol wins and later duplicates are
                    // ignored.
                    if (item is OptionSymbolInfo optionSymbolInfo && optionSymbolInfo.CallPutType != CallPutTypeEnum.Undefined)
                    {
                        // A month is marked hot if any of its symbols is hot.
                        if (optionSymbolInfo.IsHot && !hotMonthHashset.Contains(optionSymbolInfo.Month))
                        {
                            hotMonthHashset.Add(optionSymbolInfo.Month);
                        }
                        if (!tempDictionary.ContainsKey(optionSymbolInfo.Month))
                        {
                            tempDictionary.Add(optionSymbolInfo.Month, new Dictionary<string, Dictionary<CallPutTypeEnum, OptionSymbolInfo>>());
                        }
                        if (!tempDictionary[optionSymbolInfo.Month].ContainsKey(optionSymbolInfo.Strike))
                        {
                            tempDictionary[optionSymbolInfo.Month].Add(optionSymbolInfo.Strike, new Dictionary<CallPutTypeEnum, OptionSymbolInfo>());
                        }
                        if (!tempDictionary[optionSymbolInfo.Month][optionSymbolInfo.Strike].ContainsKey(optionSymbolInfo.CallPutType))
                        {
                            tempDictionary[optionSymbolInfo.Month][optionSymbolInfo.Strike].Add(optionSymbolInfo.CallPutType, optionSymbolInfo);
                        }
                    }
                }


                foreach (var monthDictionary in tempDictionary)
                {
                    var month2DArrayViewItemModelCall = new Month2DArrayViewItemModel();
                    month2DArrayViewItemModelCall.Month = monthDictionary.Key;
                    month2DArrayViewItemModelCall.IsHot = hotMonthHashset.Contains(month2DArrayViewItemModelCall.Month);
                    var month2DArrayViewItemModelPut = new Month2DArrayViewItemModel();
                    month2DArrayViewItemModelPut.Month = monthDictionary.Key;
                    month2DArrayViewItemModelPut.IsHot = hotMonthHashset.Contains(month2DArrayViewItemModelPut.Month);
                    List<SymbolInfo2DArrayViewItemModel> ItemsSourceCall = new List<SymbolInfo2DArrayViewItemModel>();
                    List<SymbolInfo2DArrayViewItemModel> ItemsSourcePut = new List<SymbolInfo2DArrayViewItemModel>();

                    // Every month gets exactly one call cell and one put cell per strike, padded
                    // with null-symbol cells, so rows line up with the strike column. For example,
                    // with strikes 100, 105 and 110 and only a call at 105, the call row is
                    // [empty, call, empty] and the put row is three empty cells.
                    for (int i = 0; i < StrikeitemsSource.Count; i++)
                    {
                        var strikeString = StrikeitemsSource[i].StrikeString;
                        var strikeItem = StrikeitemsSource[i].Strike;
                        bool hasCall = false;
                        bool hasPut = false;
                        if (monthDictionary.Value.ContainsKey(strikeString))
                        {
                            string displayStrike = string.Empty;
                            foreach (var endictionary in monthDictionary.Value[strikeString])
                            {
                                if (endictionary.Key == CallPutTypeEnum.Call)
                                {
                                    ItemsSourceCall.Add(new SymbolInfo2DArrayViewItemModel(endictionary.Value) { Strike = strikeItem });
                                    displayStrike = endictionary.Value.DisplayStrike;
                                    hasCall = true;
                                }
                                else
                                {
                                    ItemsSourcePut.Add(new SymbolInfo2DArrayViewItemModel(endictionary.Value) { Strike = strikeItem });
                                    displayStrike = endictionary.Value.DisplayStrike;
                                    hasPut = true;
                                }
                            }
                            // The strike's display text comes from the last symbol seen at it.
                            // Months without that strike leave the value set by an earlier month.
                            StrikeitemsSource[i].DisplayStrike = displayStrike;
                        }

                        if (!hasCall)
                        {
                            ItemsSourceCall.Add(new SymbolInfo2DArrayViewItemModel(null) { Strike = strikeItem });
                        }
                        if (!hasPut)
                        {
                            ItemsSourcePut.Add(new SymbolInfo2DArrayViewItemModel(null) { Strike = strikeItem });
                        }


                    }
                    ItemsSourceCall.Sort((x, y) => { return x.Strike.CompareTo(y.Strike); });
                    ItemsSourcePut.Sort((x, y) => { return x.Strike.CompareTo(y.Strike); });


                    month2DArrayViewItemModelCall.ItemsSource.AddRange(ItemsSourceCall);
                    month2DArrayViewItemModelPut.ItemsSource.AddRange(ItemsSourcePut);
                    result.Item1.Add(month2DArrayViewItemModelCall);
                    result.Item3.Add(month2DArrayViewItemModelPut);
                }

                // Month strings are parsed as decimals, and a non-numeric month throws
                // FormatException. Calls are ordered descending and puts ascending. For example,
                // months "1" and "2" give call rows 2, 1 and put rows 1, 2.
                result.Item1.Sort((x, y) => decimal.Parse(y.Month).CompareTo(decimal.Parse(x.Month)));
                result.Item3.Sort((x, y) => decimal.Parse(x.Month).CompareTo(decimal.Parse(y.Month)));

            }).Wait();


            return result;

        }

        /// <summary>
        /// Returns every real call and put symbol, skipping padding cells. It returns an empty list
        /// rather than null when there are none.
        /// </summary>
        public override object GetAllSymbol()
        {
            var symbolInfoBaseList = new List<SymbolInfoBase>();

            for (int i = 0; i < CallItemsSource.Count; i++)
            {
                for (int j = 0; j < CallItemsSource[i].ItemsSource.Count; j++)
                {
                    if (CallItemsSource[i].ItemsSource[j].SymbolInfoBase != null)
                    {
                        symbolInfoBaseList.Add(CallItemsSource[i].ItemsSource[j].SymbolInfoBase);
                    }
                }
            }
            for (int i = 0; i < PutItemsSource.Count; i++)
            {
                for (int j = 0; j < PutItemsSource[i].ItemsSource.Count; j++)
                {
                    if (PutItemsSource[i].ItemsSource[j].SymbolInfoBase != null)
                    {
                        symbolInfoBaseList.Add(PutItemsSource[i].ItemsSource[j].SymbolInfoBase);
                    }
                }
            }

            return symbolInfoBaseList;
        }

        /// <summary>
        /// Returns checked cells from call rows, then put rows, or null when none is checked.
        /// </summary>
        public override object GetSelected()
        {
            var symbolInfoBaseList = new List<SymbolInfoBase>();

            for (int i = 0; i < CallItemsSource.Count; i++)
            {
                for (int j = 0; j < CallItemsSource[i].ItemsSource.Count; j++)
                {
                    if (CallItemsSource[i].ItemsSource[j].IsChecked)
                    {
                        symbolInfoBaseList.Add(CallItemsSource[i].ItemsSource[j].SymbolInfoBase);
                    }
                }
            }
            for (int i = 0; i < PutItemsSource.Count; i++)
            {
                for (int j = 0; j < PutItemsSource[i].ItemsSource.Count; j++)
                {
                    if (PutItemsSource[i].ItemsSource[j].IsChecked)
                    {
                        symbolInfoBaseList.Add(PutItemsSource[i].ItemsSource[j].SymbolInfoBase);
                    }
                }
            }
            if (symbolInfoBaseList.Count == 0)
            {
                return null;
            }

            return symbolInfoBaseList;
        }


        /// <summary>
        /// Check state is reset before publishing because cached cells keep the checks from their
        /// previous display. Call row i and put row i can be different months, but every row has
        /// one cell per strike, so the same j range fits both.
        /// </summary>
        void InitializeItemsSource(Tuple<List<Month2DArrayViewItemModel>, List<DataStruct.StrikeItem>, List<Month2DArrayViewItemModel>> tuple)
        {
            try
            {
                for (int i = 0; i < tuple.Item1.Count; i++)
                {
                    for (int j = 0; j < tuple.Item1[i].ItemsSource.Count; j++)
                    {
                        tuple.Item1[i].ItemsSource[j].IsChecked = false;
                        tuple.Item3[i].ItemsSource[j].IsChecked = false;
                    }
                }

            }
            catch
            {

            }

            // Appends rather than replaces, which relies on InitializeItemsSource having already
            // cleared these collections.
            lock (callUiThreadLockObject) CallItemsSource.AddRange(tuple.Item1);
            lock (strikeUiThreadLockObject) StrikeItemsSource.AddRange(tuple.Item2);
            lock (putUiThreadLockObject) PutItemsSource.AddRange(tuple.Item3);

            IsLoading = false;
            IsReady = true;

        }

        /// <summary>
        /// The cache is static, so this clears grids cached for every exchange and every instance,
        /// not just the current class, before rebuilding.
        /// </summary>
        protected override void OnSymbolInfoUpdate()
        {
            readerWriterLockSlim.EnterWriteLock();
            WeakReferenceDictionary.Clear();
            readerWriterLockSlim.ExitWriteLock();

            InitializeItemsSource();
        }
    }
}
