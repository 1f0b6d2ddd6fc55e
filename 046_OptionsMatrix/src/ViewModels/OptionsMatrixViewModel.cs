/*
 * Drives an option-quote grid that shows OptionsMatrixQuoteCount months side by side, each in its
 * own OptionsMatrixQuoteViewModel. Setting ClassTypeInfo groups the option symbols by month and by
 * strike plus Adj on a background task, sorts the months and strikes, fills the child view models,
 * and places the months that are not shown on a previous stack and a next stack. The month
 * commands rotate a child view model from one end to the other and refill it with PushData, and
 * ChangeMonth rebuilds the whole window. The four flat collections hold each child's parts in
 * QuoteItemsSource order. Order-service events update a static sim-position map or trigger a
 * position query.
 */
using Newtonsoft.Json;
using OptionsMatrix.DataStruct;
using OptionsMatrix.Interface;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace OptionsMatrix.ViewModels
{
    public class OptionsMatrixViewModel : SharedSizeGroupModel, IService, IViewParameter, IDisposable
    {
        /// <summary>
        /// Sets the number of child view models the constructor creates, and so the number of
        /// months shown at once.
        /// </summary>
        private const int OptionsMatrixQuoteCount = 3;
        private readonly SynchronizationContext synchronizationContext;
        private ClassTypeInfo classTypeInfo;

        /// <summary>
        /// The write lock is held while ApplyClassTypeInfo rebuilds the cache below.
        /// </summary>
        private readonly ReaderWriterLockSlim cacheReaderWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Keyed by month, then by Strike followed by Adj, which is the same text as each strike
        /// Cell.Value, so PushData can look up a row by its cell.
        /// </summary>
        private readonly Dictionary<string/* month */, Dictionary<string/* strike + adj */, List<OptionSymbolInfo>>> cacheItemsSource = new Dictionary<string, Dictionary<string, List<OptionSymbolInfo>>>();

        public ClassTypeInfo ClassTypeInfo
        {
            get { return classTypeInfo; }
            set
            {
                // The cache and month window are rebuilt only when SetProperty reports a change.
                if (SetProperty(ref classTypeInfo, value))
                {
                    ApplyClassTypeInfo(classTypeInfo);
                }
            }
        }
        public double RowHeight { get; } = 20.0;

        private ObservableCollection<Cell> strikeItemsSource;
        public ObservableCollection<Cell> StrikeItemsSource
        {
            get { return strikeItemsSource; }
            set { SetProperty(ref strikeItemsSource, value); }
        }

        /// <summary>
        /// Months from ClassTypeInfo in sorted order; ChangeMonth positions the window by index
        /// into this list.
        /// </summary>
        private List<string> monthsItemsSource;
        /// <summary>
        /// These five collections stay index-aligned: entry i of each flat collection belongs to
        /// QuoteItemsSource[i], and the month commands move the same entry in all of them.
        /// </summary>
        public ObservableCollection<OptionsMatrixQuoteViewModel> QuoteItemsSource { get; } = new ObservableCollection<OptionsMatrixQuoteViewModel>();
        public ObservableCollection<IMatrixGrid> UnderlyingItemsSource { get; } = new ObservableCollection<IMatrixGrid>();
        public ObservableCollection<IOptionInfo> OptionInfoItemsSource { get; } = new ObservableCollection<IOptionInfo>();
        public ObservableCollection<IMatrixGrid> CallItemsSource { get; } = new ObservableCollection<IMatrixGrid>();
        public ObservableCollection<IMatrixGrid> PutItemsSource { get; } = new ObservableCollection<IMatrixGrid>();
        /// <summary>
        /// ApplyClassTypeInfo tries to start the window at this month and then sets it to empty, so
        /// it applies only once.
        /// </summary>
        public string DefaultStartMonth
        {
            get;
            set;
        }
        public string CurrentStartMonth
        {
            get
            {
                // Returns null when no month is shown.
                return currentMonths.FirstOrDefault();
            }
        }
        /// <summary>
        /// The nearest earlier month is on top of previousMonthStack and the nearest later month on
        /// top of nextMonthStack, while currentMonths lists the shown months in order.
        /// </summary>
        private readonly Stack<string> previousMonthStack = new Stack<string>();
        private readonly Stack<string> nextMonthStack = new Stack<string>();
        private readonly List<string> currentMonths = new List<string>(OptionsMatrixQuoteCount);
        /// <summary>
        /// Set before a rotation starts and cleared in its continuation; a month command that
        /// arrives while it is set returns without doing anything.
        /// </summary>
        private volatile bool isMonthChanging;

        public List<DefaultColumn> list_defaultCol = new List<DefaultColumn>();

        private readonly RelayCommand previousMonthCommand;
        public ICommand PreviousMonthCommand => previousMonthCommand;

        private bool CanPreviousMonthCommandExcute()
        {
            return previousMonthStack.Count > 0;
        }

        /// <summary>
        /// Moves the last child view model to the front and refills it with the month popped from
        /// previousMonthStack, pushing the month it showed onto nextMonthStack. Example: with
        /// months A to F shown as C, D, E, the window becomes B, C, D, next has E on top, and
        /// previous has A.
        /// </summary>
        private void PreviousMonthCommandExcute()
        {
            if (isMonthChanging)
            {
                return;
            }
            isMonthChanging = true;
            // The collection moves run on the calling thread; only the month bookkeeping and the
            // data refill run on the pool thread.
            var lastViewModel = QuoteItemsSource[QuoteItemsSource.Count - 1];
            QuoteItemsSource.RemoveAt(QuoteItemsSource.Count - 1);
            QuoteItemsSource.Insert(0, lastViewModel);

            // Each flat collection has its last entry removed and the moved view model's part
            // inserted at the front, so all of them stay aligned with QuoteItemsSource.
            UnderlyingItemsSource.RemoveAt(UnderlyingItemsSource.Count - 1);
            OptionInfoItemsSource.RemoveAt(OptionInfoItemsSource.Count - 1);
            CallItemsSource.RemoveAt(CallItemsSource.Count - 1);
            PutItemsSource.RemoveAt(PutItemsSource.Count - 1);

            UnderlyingItemsSource.Insert(0, lastViewModel.UnderlyingItemsSource);
            OptionInfoItemsSource.Insert(0, lastViewModel.OptionInfo);
            CallItemsSource.Insert(0, lastViewModel.CallItemsSource);
            PutItemsSource.Insert(0, lastViewModel.PutItemsSource);

            Task.Run(() =>
            {
                var lastMonth = currentMonths[currentMonths.Count - 1];
                currentMonths.RemoveAt(currentMonths.Count - 1);
                nextMonthStack.Push(lastMonth);

                var month = previousMonthStack.Pop();
                currentMonths.Insert(0, month);
                PushData(lastViewModel, month);
            })
            .ContinueWith((task) =>
            {
                // A continuation with no options runs whether the task completed or faulted, so
                // the flag is cleared and both commands re-query CanExecute either way.
                isMonthChanging = false;
                nextMonthCommand.RaiseCanExecuteChanged();
                previousMonthCommand.RaiseCanExecuteChanged();
            });
        }

        private readonly RelayCommand nextMonthCommand;
        public ICommand NextMonthCommand => nextMonthCommand;

        private bool CanNextMonthCommandExcute()
        {
            return nextMonthStack.Count > 0;
        }

        /// <summary>
        /// Does the mirror image of PreviousMonthCommandExcute: the first child view model moves to
        /// the end and takes the month popped from nextMonthStack, and the month it showed goes
        /// onto previousMonthStack.
        /// </summary>
        private void NextMonthCommandExcute()
        {
            if (isMonthChanging)
            {
                return;
            }
            isMonthChanging = true;
            var firstViewModel = QuoteItemsSource[0];
            QuoteItemsSource.RemoveAt(0);
            QuoteItemsSource.Add(firstViewModel);

            UnderlyingItemsSource.RemoveAt(0);
            OptionInfoItemsSource.RemoveAt(0);
            CallItemsSource.RemoveAt(0);
            PutItemsSource.RemoveAt(0);

            UnderlyingItemsSource.Add(firstViewModel.UnderlyingItemsSource);
            OptionInfoItemsSource.Add(firstViewModel.OptionInfo);
            CallItemsSource.Add(firstViewModel.CallItemsSource);
            PutItemsSource.Add(firstViewModel.PutItemsSource);

            Task.Run(() =>
            {
                var firstMonth = currentMonths[0];
                currentMonths.RemoveAt(0);
                previousMonthStack.Push(firstMonth);

                var month = nextMonthStack.Pop();
                currentMonths.Add(month);
                PushData(firstViewModel, month);

                // Once the new month's data is pushed, every call and put row of the moved view
                // model is updated.
                for (var rowIndex = 0; rowIndex < firstViewModel.CallItemsSource.Rows.Count; rowIndex++)
                {
                    firstViewModel.CallItemsSource.Rows[rowIndex].Update();
                }
                for (var rowIndex = 0; rowIndex < firstViewModel.PutItemsSource.Rows.Count; rowIndex++)
                {
                    firstViewModel.PutItemsSource.Rows[rowIndex].Update();
                }
            })
            .ContinueWith((task) =>
            {
                isMonthChanging = false;
                nextMonthCommand.RaiseCanExecuteChanged();
                previousMonthCommand.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Jumps the window so that it starts at month. Nothing happens if the month is already
        /// shown or is in neither stack. Example with six months and a window of 3: index 1 gives a
        /// window of 1, 2, 3, with 0 on the previous stack and 4 and 5 on the next stack; index 4
        /// is clamped to start 3.
        /// </summary>
        public void ChangeMonth(string month)
        {
            if (currentMonths.Contains(month))
            {
                return;
            }

            if (nextMonthStack.Contains(month) || previousMonthStack.Contains(month))
            {
                // The window size is read before clearing, so the rebuild keeps the same number of
                // months.
                var count = currentMonths.Count;
                currentMonths.Clear();
                previousMonthStack.Clear();
                nextMonthStack.Clear();

                var startIndex = monthsItemsSource.IndexOf(month);
                // Caps the start at Count minus the window size, so the window never runs past the
                // last month.
                if (monthsItemsSource.Count - 1 - (count - 1) < startIndex)
                {
                    startIndex = monthsItemsSource.Count - 1 - (count - 1);
                }
                var endIndex = startIndex + count - 1;
                // The months are pushed in ascending order, which leaves the nearest earlier month
                // on top of previousMonthStack.
                for (var itemsSourceIndex = 0; itemsSourceIndex < monthsItemsSource.Count; itemsSourceIndex++)
                {
                    var pushMonth = monthsItemsSource[itemsSourceIndex];
                    if (itemsSourceIndex < startIndex)
                    {
                        previousMonthStack.Push(pushMonth);
                    }
                    else if (itemsSourceIndex > endIndex)
                    {
                        nextMonthStack.Push(pushMonth);
                    }
                    else
                    {
                        currentMonths.Add(pushMonth);
                    }
                }
                // Reverse nextMonthStack so the month just after the window is on top.
                var nextMonths = nextMonthStack.ToArray();
                // Stack.ToArray returns the items from the top down, so pushing that array back in
                // order reverses the stack.
                nextMonthStack.Clear();
                foreach (var nextMonth in nextMonths)
                {
                    nextMonthStack.Push(nextMonth);
                }
                // QuoteItemsSource[index] is refilled with currentMonths[index] for each index in
                // the window.
                Task.Run(() =>
                {
                    for (var index = 0; index < count; index++)
                    {
                        var firstViewModel = QuoteItemsSource[index];
                        PushData(firstViewModel, currentMonths[index]);
                    }
                })
                .ContinueWith((task) =>
                {
                    nextMonthCommand.RaiseCanExecuteChanged();
                    previousMonthCommand.RaiseCanExecuteChanged();
                });
            }
        }

        public IOrderService OrderService { get; private set; }
        public IQuoteService QuoteService { get; private set; }
        public ISymbolInfoService SymbolInfoService { get; private set; }

        /// <summary>
        /// Subscribes to the order-service events, creates the month commands, and creates
        /// OptionsMatrixQuoteCount child view models, passing this view model as three of the
        /// constructor arguments and adding each child's parts to the flat collections in the same
        /// order.
        /// </summary>
        public OptionsMatrixViewModel(IOrderService orderService,
            IQuoteService quoteService,
            ISymbolInfoService symbolInfoService)
        {
            // Captures the synchronization context of the thread that constructs this object.
            this.synchronizationContext = SynchronizationContext.Current;
            this.ColumnSharedSizeGroup = "DataColumn";
            OrderService = orderService;
            OrderService.OnPositionRemove += OrderService_OnPositionRemove;
            OrderService.OnSimPosition += OnSimPosition;
            OrderService.OnQuerySimPosition += OnQuerySimPosition;
            QuoteService = quoteService;
            SymbolInfoService = symbolInfoService;

            previousMonthCommand = new RelayCommand(PreviousMonthCommandExcute, CanPreviousMonthCommandExcute);
            nextMonthCommand = new RelayCommand(NextMonthCommandExcute, CanNextMonthCommandExcute);

            for (var index = 0; index < OptionsMatrixQuoteCount; index++)
            {
                var viewModel = new OptionsMatrixQuoteViewModel(this, this, ColumnSharedSizeGroup, this);
                QuoteItemsSource.Add(viewModel);
                UnderlyingItemsSource.Add(viewModel.UnderlyingItemsSource);
                OptionInfoItemsSource.Add(viewModel.OptionInfo);
                CallItemsSource.Add(viewModel.CallItemsSource);
                PutItemsSource.Add(viewModel.PutItemsSource);
            }
        }
        /// <summary>
        /// Static, so it is shared by every instance; it maps each symbol to the latest SimPosition
        /// received for it.
        /// </summary>
        public static Dictionary<string, SimPosition> dict_acc_sim_position = new Dictionary<string, SimPosition>();
        /// <summary>
        /// Overwrites any earlier entry for the same symbol; isLast is not read.
        /// </summary>
        private void OnSimPosition(SimPosition position, bool isLast)
        {
            dict_acc_sim_position[position.Symbol] = position;
        }
        private void OnQuerySimPosition(List<SimPosition> list)
        {
            foreach (var sim_position in list)
            {
                dict_acc_sim_position[sim_position.Symbol] = sim_position;
            }
        }
        /// <summary>
        /// Any position removal starts a full QueryPosition with empty filters; the event arguments
        /// are not used.
        /// </summary>
        private void OrderService_OnPositionRemove(string brokerId, string accountId, string exchange, List<string> symbolList)
        {
            this.OrderService.QueryPosition(String.Empty, String.Empty, String.Empty, null, String.Empty);
        }
        public List<string> list_filter_account = new List<string>();
        public Dictionary<string, Dictionary<string, int>> dict_acc_position = new Dictionary<string,Dictionary<string,int>>();
        public Dictionary<string, Dictionary<string, decimal>> dict_acc_pl = new Dictionary<string, Dictionary<string, decimal>>();
        public Dictionary<string, Dictionary<string, int>> dict_workingBuyQty = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, Dictionary<string, int>> dict_workingSellQty = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// For each child view model, clears the positions in every underlying, call and put row
        /// first, then asks each cell to recompute its position. The foreach casts every cell to
        /// QuoteCell.
        /// </summary>
        public void DoFilterAccount()
        {
            foreach (var viewModel in QuoteItemsSource)
            {
                for (int i = 0; i < viewModel.UnderlyingItemsSource.Rows.Count; i++)
                {
                    viewModel.UnderlyingItemsSource.Rows[i].ClearPosition();
                }
                for (int i = 0; i < viewModel.CallItemsSource.Rows.Count; i++)
                {
                    viewModel.CallItemsSource.Rows[i].ClearPosition();
                }
                for (int i = 0; i < viewModel.PutItemsSource.Rows.Count; i++)
                {
                    viewModel.PutItemsSource.Rows[i].ClearPosition();
                }
                for (int i = 0; i < viewModel.UnderlyingItemsSource.Rows.Count; i++)
                {                    
                    foreach (QuoteCell cell in viewModel.UnderlyingItemsSource.Rows[i].Cells)
                    {
                        cell.UpdatePosition();
                    }
                }
                for (int i = 0; i < viewModel.CallItemsSource.Rows.Count; i++)
                {
                    foreach (QuoteCell cell in viewModel.CallItemsSource.Rows[i].Cells)
                    {
                        cell.UpdatePosition();
                    }
                }
                for (int i = 0; i < viewModel.PutItemsSource.Rows.Count; i++)
                {
                    foreach (QuoteCell cell in viewModel.PutItemsSource.Rows[i].Cells)
                    {
                        cell.UpdatePosition();
                    }
                }
            }
        }
        /// <summary>
        /// Runs as three chained stages. A pool task rebuilds the cache and the sorted month and
        /// strike lists. A continuation then fills the month window and the stacks. A final
        /// continuation queries real and simulated positions.
        /// </summary>
        private void ApplyClassTypeInfo(ClassTypeInfo classTypeInfo)
        {
            Task.Run(() =>
            {
                // Maps each strike to the Adj of the last symbol seen with that strike; the strike
                // cell labels below are built from it.
                var strike_setpriadj = new Dictionary<string, string>();
                try
                {
                    cacheReaderWriterLockSlim.EnterWriteLock();
                    // The cache is cleared even when the new value is null.
                    cacheItemsSource.Clear();
                    if (classTypeInfo == null)
                    {
                        // Returning here skips the month and strike lists below, but finally still
                        // releases the lock.
                        return;
                    }

                    // Any exception during grouping is caught and ignored, so the cache keeps
                    // whatever was added before it was thrown.
                    var optionSymbolInfoList = classTypeInfo.SymbolInfoHashSet.Cast<OptionSymbolInfo>().ToList();
                    for (var index = 0; index < optionSymbolInfoList.Count; index++)
                    {
                        var optionSymbolInfo = optionSymbolInfoList[index];
                        // Example: a symbol with Month "M1", Strike "100" and Adj "a" goes into
                        // cacheItemsSource["M1"]["100a"], and the call and put for that strike
                        // share one list.
                        if (!cacheItemsSource.ContainsKey(optionSymbolInfo.Month))
                        {
                            cacheItemsSource[optionSymbolInfo.Month] = new Dictionary<string, List<OptionSymbolInfo>>();
                        }
                        if (!cacheItemsSource[optionSymbolInfo.Month].ContainsKey(optionSymbolInfo.Strike + optionSymbolInfo.Adj))
                        {
                            cacheItemsSource[optionSymbolInfo.Month][optionSymbolInfo.Strike + optionSymbolInfo.Adj] = new List<OptionSymbolInfo>();
                        }
                        cacheItemsSource[optionSymbolInfo.Month][optionSymbolInfo.Strike + optionSymbolInfo.Adj].Add(optionSymbolInfo);
                        strike_setpriadj[optionSymbolInfo.Strike] = optionSymbolInfo.Adj;
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    // The lock is exited only if it is held, which covers the case where
                    // EnterWriteLock itself threw.
                    if (cacheReaderWriterLockSlim.IsWriteLockHeld)
                    {
                        cacheReaderWriterLockSlim.ExitWriteLock();
                    }
                }

                // Months and strikes are sorted with the default string comparison; row order in
                // every month comes from the strike order.
                monthsItemsSource = classTypeInfo.MonthList.ToList();
                monthsItemsSource.Sort();
                var itemsSource = classTypeInfo.StrikeList.ToList();
                itemsSource.Sort();
                // Each cell label is the strike followed by its Adj, which is the form of the
                // cache keys.
                var strikeItemsList = itemsSource.ConvertAll(x => new Cell() { Value = x + strike_setpriadj[x] });
                StrikeItemsSource = new ObservableCollection<Cell>(strikeItemsList);
            })
            .ContinueWith((task) =>
            {
                // Runs after the first task whatever its outcome, and rebuilds the window from the
                // sorted months.
                previousMonthStack.Clear();
                currentMonths.Clear();
                nextMonthStack.Clear();
                var viewModelIndex = 0;
                var monthIndex = 0;
                // With no DefaultStartMonth, the first months fill the window. Otherwise, earlier
                // months go onto previousMonthStack until the default month is reached or only
                // enough months remain to fill the window. Example: with months A to F and default
                // E, months A, B and C are pushed, D matches the remaining-count branch, and the
                // window is D, E, F.
                for (; monthIndex < monthsItemsSource.Count && viewModelIndex < QuoteItemsSource.Count; monthIndex++)
                {
                    var viewModel = QuoteItemsSource[viewModelIndex];
                    if (string.IsNullOrEmpty(DefaultStartMonth))
                    {
                        PushData(viewModel, monthsItemsSource[monthIndex]);
                        currentMonths.Add(monthsItemsSource[monthIndex]);
                        viewModelIndex++;
                    }
                    else if (monthsItemsSource[monthIndex] == DefaultStartMonth)
                    {
                        // Clearing the default sends the following months through the first branch
                        // until the window is full.
                        DefaultStartMonth = string.Empty;
                        PushData(viewModel, monthsItemsSource[monthIndex]);
                        currentMonths.Add(monthsItemsSource[monthIndex]);
                        viewModelIndex++;
                    }
                    else if (monthsItemsSource.Count - monthIndex == QuoteItemsSource.Count)
                    {
                        DefaultStartMonth = string.Empty;
                        PushData(viewModel, monthsItemsSource[monthIndex]);
                        currentMonths.Add(monthsItemsSource[monthIndex]);
                        viewModelIndex++;
                    }
                    else
                    {
                        previousMonthStack.Push(monthsItemsSource[monthIndex]);
                    }
                }
                // The loop stops at the first month not used and pushes the rest from the last
                // down, so the nearest next month ends on top.
                for (var index = monthsItemsSource.Count - 1; index >= monthIndex; index--)
                {
                    nextMonthStack.Push(monthsItemsSource[index]);
                }
                previousMonthCommand.RaiseCanExecuteChanged();
                nextMonthCommand.RaiseCanExecuteChanged();
            })
            .ContinueWith((task) =>
            {
                // QueryPosition is called with empty filters, then QuerySimPosition.
                this.OrderService.QueryPosition(String.Empty, String.Empty, String.Empty, null, String.Empty);
                this.OrderService.QuerySimPosition();
            });
        }
        /// <summary>
        /// Builds one symbol list for the month in strike-row order and hands it to the child view
        /// model. Nothing changes if the month is not cached. A strike missing in that month gets a
        /// placeholder Call and Put, so rows line up across months.
        /// </summary>
        private void PushData(OptionsMatrixQuoteViewModel optionsMatrixQuoteViewModel, string month)
        {
            if (!cacheItemsSource.ContainsKey(month))
            {
                return;
            }

            var symbolInfoList = new List<OptionSymbolInfo>();
            var hasSendOptionsMatrixUnderlyingPropertyChangedMessage = false; ;
            var hasSendOptionsMatrixUnderlyingsPropertyChangedMessage = false;
            // StrikeItemsSource sets the row order, and each cell's Value is the cache key.
            for (var index = 0; index < StrikeItemsSource.Count; index++)
            {
                var cell = StrikeItemsSource[index];
                if (cacheItemsSource[month].ContainsKey(cell.Value))
                {
                    symbolInfoList.AddRange(cacheItemsSource[month][cell.Value]);
                    if (!hasSendOptionsMatrixUnderlyingPropertyChangedMessage)
                    {
                        hasSendOptionsMatrixUnderlyingPropertyChangedMessage = true;
                        // Only the first strike found in the month supplies the option info.
                        optionsMatrixQuoteViewModel.OptionInfo.UpdateInfo(cacheItemsSource[month][cell.Value].First());
                    }

                    if (!hasSendOptionsMatrixUnderlyingsPropertyChangedMessage)
                    {
                        hasSendOptionsMatrixUnderlyingsPropertyChangedMessage = true;

                        var optionSymbolInfo = cacheItemsSource[month][cell.Value].First();
                        // The underlying is taken from the first cached symbol of the first strike
                        // found, and its symbol info and GetUnderlyingF result are added once.
                        var underlying = SymbolInfoService.GetUnderlying(optionSymbolInfo.Symbol);
                        var symbolInfo = SymbolInfoService.GetSymbolInfo(underlying);

                        optionsMatrixQuoteViewModel.AddUnderlying(symbolInfo, SymbolInfoService.GetUnderlyingF(optionSymbolInfo.Symbol));
                    }
                }
                else
                {
                    symbolInfoList.Add(new OptionSymbolInfo() { CallPutType = CallPutTypeEnum.Call });
                    symbolInfoList.Add(new OptionSymbolInfo() { CallPutType = CallPutTypeEnum.Put });
                }
            }
            optionsMatrixQuoteViewModel.AddOptionSymbolInfos(symbolInfoList);
        }

        /// <summary>
        /// Disposes each child view model and unsubscribes from OnPositionRemove.
        /// </summary>
        public void Dispose()
        {
            foreach (var viewModel in QuoteItemsSource)
            {
                viewModel.Dispose();
            }
            OrderService.OnPositionRemove -= OrderService_OnPositionRemove;
        }
    }
}
