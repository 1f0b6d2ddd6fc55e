/*
 * Turns a query's fills into one summary row per symbol and lets the chosen row filter the detail.
 * OnQueryCompleted groups the fills by Symbol and folds each group into one row. It records each
 * row's distinct order ids in a new map, then installs that map and the new Summaries. The
 * SelectedSummary setter looks the chosen row up in that map and passes the ids, or null, to
 * Detail.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;

namespace FilledReportModule.ViewModels
{
    /// <summary>
    /// The summary panel beside the fills: one row per symbol with its bought, sold and net
    /// quantity, built from the detail's query result. Choosing a row shows only that symbol's
    /// fills in the detail (its VisibleIds); choosing none shows all.
    /// </summary>
    public class FilledReportSummaryViewModel : BindableBase
    {
        /// <summary>
        /// Maps each summary row to the distinct order ids of its fills. OnQueryCompleted replaces
        /// the whole map rather than editing it.
        /// </summary>
        private Dictionary<FilledReportSummary, ObservableCollection<string>> _orderIds = new Dictionary<FilledReportSummary, ObservableCollection<string>>();

        public FilledReportDetailViewModel Detail { get; set; }

        private ObservableCollection<FilledReportSummary> _summaries = new ObservableCollection<FilledReportSummary>();
        public ObservableCollection<FilledReportSummary> Summaries
        {
            get { return _summaries; }
            private set { SetProperty(ref _summaries, value); }
        }

        private FilledReportSummary _selectedSummary;
        public FilledReportSummary SelectedSummary
        {
            get { return _selectedSummary; }
            set
            {
                SetProperty(ref _selectedSummary, value);
                if (Detail != null)
                {
                    // A null selection, or a row missing from the current map, clears the filter.
                    // A row left over from an earlier query result is one such case.
                    Detail.VisibleIds = (value != null && _orderIds.ContainsKey(value)) ? _orderIds[value] : null;
                }
            }
        }

        public void OnQueryCompleted(List<FilledReport> fillreports)
        {
            var orderIds = new Dictionary<FilledReportSummary, ObservableCollection<string>>();
            // GroupBy yields groups in the order each symbol first appears, so the rows follow the
            // query order; an empty list gives no rows.
            foreach (var fills in fillreports.GroupBy(fr => fr.Symbol))
            {
                FilledReportSummary row = null;
                foreach (FilledReport fr in fills)
                {
                    // The first fill of a symbol seeds the row through the SummaryEnum.Symbol
                    // constructor, and each later fill is summed into that row.
                    var detail = new FilledReportSummary(fr);
                    if (row == null)
                    {
                        row = new FilledReportSummary(detail, SummaryEnum.Symbol);
                    }
                    else
                    {
                        row.SumTheNewReport(detail);
                    }
                }
                // Fills with OrderIDs O1, O1, O2 give the ids [O1, O2]. Here row is never null,
                // because a group is never empty.
                orderIds[row] = new ObservableCollection<string>(fills.Select(fr => fr.OrderID).Distinct());
            }
            // The map is set before Summaries changes, so any selection made in response to the
            // new rows is looked up in the matching map.
            _orderIds = orderIds;
            Summaries = new ObservableCollection<FilledReportSummary>(orderIds.Keys);
        }
    }
}
