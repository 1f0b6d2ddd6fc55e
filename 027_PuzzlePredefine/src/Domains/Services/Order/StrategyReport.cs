using System.Collections.Generic;
using System.Linq;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// The report of an order a strategy sends for one symbol; the first report of a strategy and
    /// symbol also collects every later one in AllReports, by ReportID.
    /// </summary>
    public class StrategyReport : ExecutionReport
    {
        public Dictionary<string, StrategyReport> AllReports { get; } = new Dictionary<string, StrategyReport>();

        /// <summary>
        /// Filled quantity over all collected reports.
        /// </summary>
        public int StrategyCumQty
        {
            get { return AllReports.Values.Sum(r => r.CumQty); }
        }

        /// <summary>
        /// Working quantity over all collected reports.
        /// </summary>
        public int StrategyLeavesQty
        {
            get { return AllReports.Values.Sum(r => r.LeavesQty); }
        }
    }
}
