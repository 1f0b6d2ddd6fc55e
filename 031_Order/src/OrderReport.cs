/*
 * Shows one account's orders in a read-only grid. The constructor builds eight fixed columns,
 * takes a one-time copy of the shared report list, keeps only the reports whose "BrokerID-Account"
 * key equals the given one, and sets that list as the grid's items. The items are a plain List
 * made once, so reports added to the shared list later do not appear in an open report.
 */
using System.Linq;
using System.Windows.Controls;

namespace Order
{
    /// <summary>
    /// The orders of one account ("BrokerID-Account"), as they stand in the order list when it is
    /// opened (UserControl2's test button shows it in a window).
    /// </summary>
    public class OrderReport : UserControl
    {
        public OrderReport(string brokerAccount)
        {
            DataGrid grid = new DataGrid();
            grid.IsReadOnly = true;
            // Only the eight columns added below appear, in this order. Each column is bound by
            // property name.
            grid.AutoGenerateColumns = false;
            grid.Columns.Add(new DataGridTextColumn { Header = "Date", Binding = new System.Windows.Data.Binding("Date") });
            grid.Columns.Add(new DataGridTextColumn { Header = "Time", Binding = new System.Windows.Data.Binding("Time") });
            grid.Columns.Add(new DataGridTextColumn { Header = "Symbol", Binding = new System.Windows.Data.Binding("Symbol") });
            grid.Columns.Add(new DataGridTextColumn { Header = "Side", Binding = new System.Windows.Data.Binding("BuySell") });
            grid.Columns.Add(new DataGridTextColumn { Header = "Price", Binding = new System.Windows.Data.Binding("OrderPrice") });
            grid.Columns.Add(new DataGridTextColumn { Header = "Quantity", Binding = new System.Windows.Data.Binding("OrderQty") });
            grid.Columns.Add(new DataGridTextColumn { Header = "Filled", Binding = new System.Windows.Data.Binding("CumQty") });
            grid.Columns.Add(new DataGridTextColumn { Header = "Status", Binding = new System.Windows.Data.Binding("Status") });
            // The first ToList copies the shared list, and the filter then runs on that copy. For
            // example, the key "B1-A7" keeps a report with BrokerID "B1" and Account "A7". A null
            // key matches nothing, because the joined text is never null.
            grid.ItemsSource = Common.list_all_report.ToList().Where(r => r.BrokerID + "-" + r.Account == brokerAccount).ToList();
            Content = grid;
        }
    }
}
