using Puzzle.Predefine.Domains.Services.Order;

namespace FlashOrderBox.DataModels
{
    /// <summary>
    /// A working order in the ladder's report popup (listBox): time, kind, price and quantity left.
    /// A stop order shows its stop price.
    /// </summary>
    public class ReportListItem
    {
        public ReportListItem(ExecutionReport report)
        {
            Report = report;
        }

        public ExecutionReport Report { get; }

        public string Time
        {
            get { return Report.TransactDateTime.ToString("HH:mm:ss"); }
        }

        public string OrderType
        {
            get { return Report.OrderType.ToString(); }
        }

        public string Price
        {
            get { return string.IsNullOrEmpty(Report.StopPriceString) ? Report.PriceString : Report.StopPriceString; }
        }

        public int LeavesQty
        {
            get { return Report.LeavesQty; }
        }
    }
}
