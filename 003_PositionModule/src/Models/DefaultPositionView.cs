using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Prism.Mvvm;
using PositionModule.DataStruct;
using PositionModule.Interface;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionModule.Models
{
    /// <summary>
    /// The rows of the position grid: one row per position key, fed from the order service's
    /// positions, shown when every filter passes, with the totals row on top while
    /// IsShowSummaryRow is set. The totals cover the rows shown. ItemsSource may be changed from
    /// the feeding thread; the grid reads it under the same lock.
    /// </summary>
    public class DefaultPositionView : BindableBase, IIsShowSummaryRow, IDisposable
    {
        private readonly IOrderService orderService;
        private readonly IQuoteService quoteService;
        private readonly object locker = new object();
        private readonly Dictionary<string, PositionViewData> rows = new Dictionary<string, PositionViewData>();
        private readonly List<Func<PositionViewData, bool>> filters = new List<Func<PositionViewData, bool>>();
        private readonly SummaryPositionViewData summary;
        private bool isShowSummaryRow = true;

        public DefaultPositionView(IOrderService orderService, IQuoteService quoteService)
        {
            this.orderService = orderService;
            this.quoteService = quoteService;
            summary = new SummaryPositionViewData(quoteService, orderService);
            BindingOperations.EnableCollectionSynchronization(ItemsSource, locker);
            ItemsSource.Add(summary);
        }

        public ObservableCollection<PositionViewData> ItemsSource { get; } = new ObservableCollection<PositionViewData>();

        public bool IsShowSummaryRow
        {
            get { return isShowSummaryRow; }
            set
            {
                if (isShowSummaryRow == value) return;
                isShowSummaryRow = value;
                lock (locker)
                {
                    if (value)
                        ItemsSource.Insert(0, summary);
                    else
                        ItemsSource.Remove(summary);
                }
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Drops every row and every filter.
        /// </summary>
        public void Clear()
        {
            lock (locker)
            {
                foreach (var row in rows.Values)
                {
                    row.Dispose();
                }
                rows.Clear();
                filters.Clear();
                summary.Clear();
                ItemsSource.Clear();
                if (isShowSummaryRow)
                    ItemsSource.Add(summary);
            }
        }

        public void AddFilter(Func<PositionViewData, bool> filter)
        {
            lock (locker)
            {
                filters.Add(filter);
            }
        }

        public void ClearFilter()
        {
            lock (locker)
            {
                filters.Clear();
            }
            UpdateFilter();
        }

        /// <summary>
        /// Shows or hides every row by the current filters.
        /// </summary>
        public void UpdateFilter()
        {
            lock (locker)
            {
                foreach (var row in rows.Values)
                {
                    Show(row);
                }
            }
        }

        /// <summary>
        /// A new key gets a row, a known key updates its row; the row is then shown or hidden by
        /// the filters.
        /// </summary>
        public void Feed(Position position)
        {
            lock (locker)
            {
                if (!rows.TryGetValue(position.Key, out PositionViewData row))
                {
                    row = new DetailPositionViewData(quoteService, orderService, position.Key, this);
                    rows.Add(position.Key, row);
                }
                row.Update(position);
                Show(row);
            }
        }

        public void Dispose()
        {
            Clear();
            summary.Dispose();
        }

        private void Show(PositionViewData row)
        {
            bool show = filters.All(f => f(row));
            if (show && !ItemsSource.Contains(row))
            {
                ItemsSource.Add(row);
                summary.Add(row);
            }
            else if (!show && ItemsSource.Contains(row))
            {
                ItemsSource.Remove(row);
                summary.Remove(row);
            }
        }
    }
}
