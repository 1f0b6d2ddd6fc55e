/*
 * Fills one matrix cell from the data feeds that suit its column's value kind. Quote, Greeks,
 * simulated position and position objects go to Update(object), which queues the work on the
 * thread pool. The cell keeps the last object of each type, so a change of value kind can redraw
 * it from cached data. Column events keep the cell's Width, value kind and lifetime in step, and
 * Dispose detaches those handlers. Position and PnL figures are summed across the view model's
 * per-account dictionaries, limited to list_filter_account when that list is not empty.
 */
using OptionsMatrix.Interface;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace OptionsMatrix.DataStruct
{
    public class QuoteCell : Cell
    {
        /// <summary>
        /// Both GetDefaultValue branches and every ValueChange reset resolve to this empty text.
        /// </summary>
        private const string DEFAULT_DISPLAY = "";

        /// <summary>
        /// UpdatePosition sums by this symbol, while DoUpdate(Position) uses the symbol carried by
        /// the position object.
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Represent the simulated position
        /// </summary>
        public SimPosition simPosition;

        /// <summary>
        /// Represent the actual position
        /// </summary>
        private Position position;

        /// <summary>
        /// The last Greeks and quote objects received; Update() resends them when the value kind
        /// changes.
        /// </summary>
        private GreeksData greeksData;
        private QuoteData quoteData;
        private ColumnValueSourceTypeEnum columnValueSourceType;

        private ViewModels.OptionsMatrixViewModel objOptionsMatrixViewModel;

        /// <summary>
        /// Guards only the swap of updateTask, so each new continuation is chained after the one
        /// queued just before it.
        /// </summary>
        private readonly object updateLock = new object();
        /// <summary>
        /// Starts as a completed task, so the first continuation can run at once.
        /// </summary>
        private Task updateTask = Task.FromResult(0);

        public ColumnValueSourceTypeEnum ColumnValueSourceType
        {
            get { return columnValueSourceType; }
            set
            {
                // Cells in fixed columns keep the kind taken in the constructor; only cells of a
                // ValueSourceChangeColumn follow later changes.
                if (!(this.Column is ValueSourceChangeColumn))
                return;
                
                if (SetProperty(ref columnValueSourceType, value))
                {
                    // Replays the cached data through the queued Update path, so the new kind
                    // shows once the thread pool reaches that work.
                    this.Update();
                }
            }
        }

        public event Action<object> Removed;
        public event Action<object, string , string> ValueChanged;

        public IColumn Column { get; private set; }

        public double Width
        {
            get
            {
                return this.Column.Width;
            }
        }

        public int IntValue
        {
            get
            {
                int tempInt = 0;
                // Empty or non-integer text, such as "" or "1.5", reads as 0.
                if (int.TryParse(this.Value, out tempInt))
                {
                    return tempInt;
                }
                else return 0;
            }
            set
            {
                // The comparison is on text, so setting 0 while Value is "" still assigns "0".
                if (this.Value == value.ToString())
                {
                    return;
                }

                // ValueChanged is raised only for Model cells, with the old and new text, and
                // before Value is changed.
                if (this.columnValueSourceType == ColumnValueSourceTypeEnum.Model)
                {
                    this.OnValueChanging(this.Value, value.ToString());
                }

                this.Value = value.ToString();
                RaisePropertyChanged("IntValue");
            }
        }

        public QuoteCell(IColumn column , ViewModels.OptionsMatrixViewModel _OptionsMatrixViewModel)
        {
            this.objOptionsMatrixViewModel = _OptionsMatrixViewModel;

            this.Column = column;

            // The column keeps references to these handlers until Dispose removes them.
            this.Column.ColumnValueSourceTypeChanged += ColumnDefine_ColumnValueSourceTypeChanged;
            this.Column.WidthChanged += Column_WidthChanged;
            this.Column.Removed += Column_Removed;

            this.columnValueSourceType = column.ColumnValueSourceType;

            this.ColumnSharedSizeGroup = column.ColumnSharedSizeGroup;

            // Writes the field directly, so no change notification is raised and the change
            // tracking in Cell.Value never sees this starting value.
            this._Value = GetDefaultValue(this.columnValueSourceType);
        }

        /// <summary>
        /// Calls the empty base hook, then reports the old and new text to ValueChanged
        /// subscribers. In this class only the IntValue setter triggers it.
        /// </summary>
        protected override void OnValueChanging(string oldValue, string newValue)
        {
            base.OnValueChanging(oldValue, newValue);
            if (ValueChanged != null)
            {
                ValueChanged(this, oldValue, newValue);
            }
        }

        private void Column_WidthChanged(IColumn column)
        {
            // Width reads straight through to the column, so raising the notification is all a
            // binding needs.
            RaisePropertyChanged("Width");
        }

        private void Column_Removed(IColumn column)
        {
            // Forwards the column's removal with this cell as the sender.
            if (Removed != null)
            {
                Removed(this);
            }
        }

        private void ColumnDefine_ColumnValueSourceTypeChanged(IColumn columnDefine)
        {
            // For ValueSourceChangeColumn cells, setting the kind first queues a replay of cached
            // data. That queued call already holds the old position object, so clearing the field
            // below does not stop it from being applied.
            this.ColumnValueSourceType = columnDefine.ColumnValueSourceType;
            this.ClearPosition();
        }

        /// <summary>
        /// The work runs on a thread-pool task, so the call returns before Value changes, and
        /// updates from several calls are applied in call order.
        /// </summary>
        public void Update(object obj)
        {
            // A null argument queues nothing and leaves Value as it is.
            if (obj == null) return;

            lock (updateLock)
            {
            // Each continuation waits for the previous one and runs on the default scheduler. With
            // default options it also runs after a faulted predecessor, so one failed update does
            // not block later ones. The Value and ValueChange setters therefore run on a pool
            // thread.
            updateTask = updateTask.ContinueWith(_ =>
            {
                switch (obj)
                {
                    case QuoteData tQuoteData:
                        this.DoUpdate(tQuoteData);
                        break;
                    case GreeksData tGreeksData:
                        this.DoUpdate(tGreeksData);
                        break;
                    case Puzzle.Predefine.Domains.Services.Order.SimPosition tSimPosition:
                        this.DoUpdate(tSimPosition);
                        break;
                    case Puzzle.Predefine.Domains.Services.Order.Position tPosition:
                        this.DoUpdate(tPosition);
                        break;
                    // Any other object type is ignored.
                    default:
                        {
                        }
                        break;
                }
            }, TaskScheduler.Default);
            }
        }

        public virtual void Dispose()
        {
            // Without this, later column events would still reach this cell.
            this.Column.ColumnValueSourceTypeChanged -= ColumnDefine_ColumnValueSourceTypeChanged;
            this.Column.WidthChanged -= Column_WidthChanged;
            this.Column.Removed -= Column_Removed;
        }

        private void DoUpdate(SimPosition simPosition)
        {
            if (simPosition == null)
            {
                Value = GetDefaultValue(this.columnValueSourceType);
                ValueChange = DEFAULT_DISPLAY;
                return;
            }
            this.simPosition = simPosition;
            // Only Model cells show the simulated quantity; every other kind keeps the cached
            // object but leaves Value untouched.
            switch (this.ColumnValueSourceType)
            {
                case ColumnValueSourceTypeEnum.Model:
                    Value = this.simPosition.Quantity.ToString();
                    ValueChange = DEFAULT_DISPLAY;
                    break;
                default:
                    return;
            }
        }

        private void DoUpdate(Position position)
        {
            if (position == null)
            {
                Value = GetDefaultValue(this.columnValueSourceType);
                return;
            }

            this.position = position;
            switch (this.ColumnValueSourceType)
            {
                #region PnL條件判斷
                // Example: dict_acc_pl holds 150 for account A and -200 for account B on this
                // symbol. This gives "-50" with no filter and "150" when the filter lists only A.
                // ValueChange copies Value, so the sign picks the colour.
                case ColumnValueSourceTypeEnum.PnL:
                    {
                        string tempSymbol = position.Symbol;
                        if (!string.IsNullOrEmpty(tempSymbol))
                        {
                            decimal tempSum_Value = 0;
                            // Iterates over a copy of the account keys; accounts without an entry
                            // for the symbol add nothing.
                            foreach (string acc in this.objOptionsMatrixViewModel.dict_acc_pl.Keys.ToList())
                            {
                                if (this.objOptionsMatrixViewModel.list_filter_account.Count != 0)
                                {
                                    if (this.objOptionsMatrixViewModel.list_filter_account.Contains(acc))
                                    {
                                        if (this.objOptionsMatrixViewModel.dict_acc_pl[acc].ContainsKey(tempSymbol))
                                            tempSum_Value += this.objOptionsMatrixViewModel.dict_acc_pl[acc][tempSymbol];
                                    }
                                }
                                else
                                {
                                    if (this.objOptionsMatrixViewModel.dict_acc_pl[acc].ContainsKey(tempSymbol))
                                        tempSum_Value += this.objOptionsMatrixViewModel.dict_acc_pl[acc][tempSymbol];
                                }
                            }
                            // A zero sum shows as blank text rather than "0", which also gives the
                            // par brush through ValueChange.
                            if (tempSum_Value != 0)
                            {
                                Value = tempSum_Value.ToString();
                            }
                            else
                            {
                                Value = "";
                            }
                            ValueChange = Value;
                        }
                    }
                    break;
                #endregion
                case ColumnValueSourceTypeEnum.Position:
                    {
                        // Switches ValueChange colouring to the buy and sell brushes for position
                        // counts; nothing in this class sets it back to 0.
                        ValueChangeType = 1;
                        string tempSymbol = position.Symbol;
                        if (!string.IsNullOrEmpty(tempSymbol))
                        {
                            // Uses the same account filtering as the PnL branch, but sums whole
                            // quantities from dict_acc_position.
                            int tempSum_Value = 0;
                            foreach (string acc in this.objOptionsMatrixViewModel.dict_acc_position.Keys.ToList())
                            {
                                if (this.objOptionsMatrixViewModel.list_filter_account.Count != 0)
                                {
                                    if (this.objOptionsMatrixViewModel.list_filter_account.Contains(acc))
                                    {
                                        if (this.objOptionsMatrixViewModel.dict_acc_position[acc].ContainsKey(tempSymbol))
                                            tempSum_Value += this.objOptionsMatrixViewModel.dict_acc_position[acc][tempSymbol];
                                    }
                                }
                                else
                                {
                                    if (this.objOptionsMatrixViewModel.dict_acc_position[acc].ContainsKey(tempSymbol))
                                        tempSum_Value += this.objOptionsMatrixViewModel.dict_acc_position[acc][tempSymbol];
                                }
                            }
                            if(tempSum_Value!=0)
                            {
                                Value = tempSum_Value.ToString();
                            }
                            else
                            {
                                Value = "";
                            }
                            ValueChange = Value;
                        }
                    }
                    break;
                default:
                    return;
            }
        }

        private void DoUpdate(GreeksData greeksData)
        {
            if (greeksData == null)
            {
                Value = GetDefaultValue(this.columnValueSourceType);
                return;
            }

            this.greeksData = greeksData;
            switch (this.ColumnValueSourceType)
            {
                case ColumnValueSourceTypeEnum.Impliedvolatility:
                    // Symbols containing ".F." take volatility only from Greeks of type
                    // "Volatility"; other Greeks types leave the cell unchanged. All other symbols
                    // show implied volatility and its change.
                    if (greeksData.Symbol.Contains(".F."))
                    {
                        if (greeksData.GreeksType == "Volatility")
                        {
                            this.Value = this.greeksData.VolatilityString;
                            this.ValueChange = this.greeksData.VolatilityChangeString;
                        }
                    }
                    else 
                    {
                        this.Value = this.greeksData.ImpVolString;
                        this.ValueChange = this.greeksData.ImpVolChangeString;
                    }
                    break;
                case ColumnValueSourceTypeEnum.MIV:
                    this.Value = this.greeksData.MIVString;
                    this.ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.BIV:
                    this.Value = this.greeksData.BIVString;
                    this.ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.SIV:
                    this.Value = this.greeksData.SIVString;
                    this.ValueChange = DEFAULT_DISPLAY;
                    break;
                // CIV and PIV both display CPIVString; they differ only in the header their column
                // shows.
                case ColumnValueSourceTypeEnum.CIV:
                    this.Value = this.greeksData.CPIVString;
                    this.ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.PIV:
                    this.Value = this.greeksData.CPIVString;
                    this.ValueChange = DEFAULT_DISPLAY;
                    break;
                // Delta and Vega feed their own text to ValueChange, so the colour follows the
                // sign of the value.
                case ColumnValueSourceTypeEnum.Delta:
                    this.Value = this.greeksData.DeltaString;
                    this.ValueChange = this.greeksData.DeltaString;
                    break;
                case ColumnValueSourceTypeEnum.Vega:
                    this.Value = this.greeksData.VegaString;
                    this.ValueChange = this.greeksData.VegaString;
                    break;
                case ColumnValueSourceTypeEnum.ExtrinsicValue:
                    this.Value = this.greeksData.ExtValString;
                    this.ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.SettlementImpliedvolatility:
                    this.Value = this.greeksData.PreImpVolString;
                    this.ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.ImpliedvolatilityChange:
                    this.Value = this.greeksData.ImpVolChangeString;
                    this.ValueChange = this.greeksData.ImpVolChangeString;
                    break;
                case ColumnValueSourceTypeEnum.ImpliedvolatilityChangePercent:
                    this.Value = this.greeksData.ImpVolChangePercentString;
                    this.ValueChange = this.greeksData.ImpVolChangePercentString;
                    break;
                case ColumnValueSourceTypeEnum.STD:
                    {
                        // Straddle text is taken only from Greeks of type "Volatility"; other
                        // types leave Value as it was.
                        if(greeksData.GreeksType == "Volatility")
                        {
                            this.Value = this.greeksData.StraddleString;
                            this.ValueChange = DEFAULT_DISPLAY;
                        }
                    }
                    break;
                default:
                    return;
            }
        }

        private void DoUpdate(QuoteData quoteData)
        {
            if (quoteData == null)
            {
                Value = GetDefaultValue(this.columnValueSourceType);
                return;
            }

            this.quoteData = quoteData;
            switch (this.ColumnValueSourceType)
            {
                case ColumnValueSourceTypeEnum.MidPrice:
                    this.Value = this.quoteData.MidPriceString;
                    this.ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.TradedVolume:
                    // long.MinValue is shown as "-" instead of a number.
                    this.Value = this.quoteData.TradeVolume == long.MinValue ? "-" : this.quoteData.TradeVolume.ToString();
                    this.ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.OpenInterest:
                    this.Value = this.quoteData.OpenInterest.ToString();
                    this.ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.Last:
                    this.Value = this.quoteData.TradingPriceString;
                    this.ValueChange = DEFAULT_DISPLAY;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Recomputes PnL or Position totals from the per-account dictionaries using this.Symbol,
        /// with the same filtering as DoUpdate(Position), and needs no Position object. It runs on
        /// the caller's thread, not through the update queue, so it can interleave with queued
        /// updates.
        /// </summary>
        public void UpdatePosition()
        {
            switch (this.ColumnValueSourceType)
            {
                #region PnL條件判斷
                case ColumnValueSourceTypeEnum.PnL:
                    {
                        // Nothing changes while Symbol is null or empty.
                        if (!string.IsNullOrEmpty(this.Symbol))
                        {
                            decimal tempSum_Value = 0;
                            foreach (string acc in this.objOptionsMatrixViewModel.dict_acc_pl.Keys.ToList())
                            {
                                if (this.objOptionsMatrixViewModel.list_filter_account.Count != 0)
                                {
                                    if (this.objOptionsMatrixViewModel.list_filter_account.Contains(acc))
                                    {
                                        if (this.objOptionsMatrixViewModel.dict_acc_pl[acc].ContainsKey(this.Symbol))
                                            tempSum_Value += this.objOptionsMatrixViewModel.dict_acc_pl[acc][this.Symbol];
                                    }
                                }
                                else
                                {
                                    if (this.objOptionsMatrixViewModel.dict_acc_pl[acc].ContainsKey(this.Symbol))
                                        tempSum_Value += this.objOptionsMatrixViewModel.dict_acc_pl[acc][this.Symbol];
                                }
                            }
                            if (tempSum_Value != 0)
                            {
                                Value = tempSum_Value.ToString();
                            }
                            else
                            {
                                Value = "";
                            }
                            this.ValueChange = Value;
                        }
                    }
                    break;
                #endregion
                case ColumnValueSourceTypeEnum.Position:
                    {
                        ValueChangeType = 1;
                        if (!string.IsNullOrEmpty(this.Symbol))
                        {
                            int tempSum_Value = 0;
                            foreach (string acc in this.objOptionsMatrixViewModel.dict_acc_position.Keys.ToList())
                            {
                                if (this.objOptionsMatrixViewModel.list_filter_account.Count != 0)
                                {
                                    if (this.objOptionsMatrixViewModel.list_filter_account.Contains(acc))
                                    {
                                        if (this.objOptionsMatrixViewModel.dict_acc_position[acc].ContainsKey(this.Symbol))
                                            tempSum_Value += this.objOptionsMatrixViewModel.dict_acc_position[acc][this.Symbol];
                                    }
                                }
                                else
                                {
                                    if (this.objOptionsMatrixViewModel.dict_acc_position[acc].ContainsKey(this.Symbol))
                                        tempSum_Value += this.objOptionsMatrixViewModel.dict_acc_position[acc][this.Symbol];
                                }
                            }
                            if (tempSum_Value != 0)
                            {
                                Value = tempSum_Value.ToString();
                            }
                            else
                            {
                                Value = "";
                            }
                            this.ValueChange = Value;
                        }
                    }
                    break;
                default:
                    return;
            }
        }

        #region update
        /// <summary>
        /// Resends the cached objects through the queue in this order; any field that is still null
        /// is skipped.
        /// </summary>
        public void Update()
        {
            this.Update(this.position);
            this.Update(this.simPosition);
            this.Update(this.quoteData);
            this.Update(this.greeksData);
        }

        /// <summary>
        /// Drops all four cached objects, so a later Update() replays nothing, and shows the
        /// default text at once on the caller's thread.
        /// </summary>
        public void CLearData()
        {
            this.simPosition = null;
            this.position = null;
            this.greeksData = null;
            this.quoteData = null;
            this.Value = GetDefaultValue(this.columnValueSourceType);
            this.ValueChange = DEFAULT_DISPLAY;
        }

        public void ClearPosition()
        {
            // Only the real position is dropped; the simulated position and the market data stay
            // cached.
            this.position = null;
            switch (this.ColumnValueSourceType)
            {
                #region PnL條件判斷
                case ColumnValueSourceTypeEnum.PnL:
                case ColumnValueSourceTypeEnum.Position:
                    // ValueChange is not touched here.
                    this.Value = "";
                    break;
                    #endregion
            }
        }
        #endregion

        /// <summary>
        /// Both branches return empty text: Model through string.Empty and every other kind through
        /// DEFAULT_DISPLAY.
        /// </summary>
        private static string GetDefaultValue(ColumnValueSourceTypeEnum columnValueSourceType)
        {
            if (columnValueSourceType == ColumnValueSourceTypeEnum.Model)
            {
                return string.Empty;
            }

            return DEFAULT_DISPLAY;
        }
    }
}
