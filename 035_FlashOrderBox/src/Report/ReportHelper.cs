using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;

namespace FlashOrderBox.Report
{
    /// <summary>
    /// The ladder's working orders of the shown account and symbol, by report ID and by price: stop
    /// orders (STOP, STOPLIMIT, TSTOP, TSTPLMT) under their stop price, the others under their
    /// price, both as decimals (the report's scaled long / 10^10), as the ladder's rows hold them.
    /// A report that has no quantity left takes its order off.
    /// </summary>
    public class ReportHelper
    {
        private readonly Dictionary<string, ExecutionReport> reports = new Dictionary<string, ExecutionReport>();

        /// <summary>Where each held order was filed (its map and price), in case its report changes.</summary>
        private readonly Dictionary<string, KeyValuePair<Dictionary<decimal, List<ExecutionReport>>, decimal>> places
            = new Dictionary<string, KeyValuePair<Dictionary<decimal, List<ExecutionReport>>, decimal>>();

        public Dictionary<decimal, List<ExecutionReport>> priceMap { get; } = new Dictionary<decimal, List<ExecutionReport>>();

        public Dictionary<decimal, List<ExecutionReport>> stopPriceMap { get; } = new Dictionary<decimal, List<ExecutionReport>>();

        public int Count
        {
            get { lock (reports) { return reports.Count; } }
        }

        /// <summary>Open buy and sell quantities as of the last UpdateQty.</summary>
        public int BidQty { get; private set; }

        public int AskQty { get; private set; }

        /// <summary>A copy, so that the caller may cancel orders while it walks them.</summary>
        public List<ExecutionReport> AllExecutionReport
        {
            get { lock (reports) { return reports.Values.ToList(); } }
        }

        public void Add(ExecutionReport report)
        {
            lock (reports)
            {
                Remove(report.ReportID);
                if (report.LeavesQty > 0)
                {
                    reports[report.ReportID] = report;
                    Dictionary<decimal, List<ExecutionReport>> map = IsStop(report) ? stopPriceMap : priceMap;
                    decimal price = PriceOf(report);
                    if (!map.TryGetValue(price, out List<ExecutionReport> list))
                    {
                        map[price] = list = new List<ExecutionReport>();
                    }
                    list.Add(report);
                    places[report.ReportID] = new KeyValuePair<Dictionary<decimal, List<ExecutionReport>>, decimal>(map, price);
                }
            }
        }

        public void Clear()
        {
            lock (reports)
            {
                reports.Clear();
                places.Clear();
                priceMap.Clear();
                stopPriceMap.Clear();
                BidQty = 0;
                AskQty = 0;
            }
        }

        public void UpdateQty()
        {
            lock (reports)
            {
                BidQty = reports.Values.Where(r => r.BSType == BSType.Buy).Sum(r => r.LeavesQty);
                AskQty = reports.Values.Where(r => r.BSType == BSType.Sell).Sum(r => r.LeavesQty);
            }
        }

        /// <summary>The orders at a price, limit orders first, then stop orders.</summary>
        public List<ExecutionReport> GetExecutionReportList(decimal price)
        {
            lock (reports)
            {
                List<ExecutionReport> list = new List<ExecutionReport>();
                if (priceMap.TryGetValue(price, out List<ExecutionReport> limits))
                {
                    list.AddRange(limits);
                }
                if (stopPriceMap.TryGetValue(price, out List<ExecutionReport> stops))
                {
                    list.AddRange(stops);
                }
                return list;
            }
        }

        public int GetBidQtyL(decimal price)
        {
            return Qty(priceMap, price, BSType.Buy);
        }

        public int GetAskQtyL(decimal price)
        {
            return Qty(priceMap, price, BSType.Sell);
        }

        public int GetBidQtyS(decimal price)
        {
            return Qty(stopPriceMap, price, BSType.Buy);
        }

        public int GetAskQtyS(decimal price)
        {
            return Qty(stopPriceMap, price, BSType.Sell);
        }

        private int Qty(Dictionary<decimal, List<ExecutionReport>> map, decimal price, BSType side)
        {
            lock (reports)
            {
                return map.TryGetValue(price, out List<ExecutionReport> list)
                    ? list.Where(r => r.BSType == side).Sum(r => r.LeavesQty)
                    : 0;
            }
        }

        private void Remove(string reportID)
        {
            if (!reports.TryGetValue(reportID, out ExecutionReport old))
            {
                return;
            }
            reports.Remove(reportID);
            KeyValuePair<Dictionary<decimal, List<ExecutionReport>>, decimal> place = places[reportID];
            places.Remove(reportID);
            List<ExecutionReport> list = place.Key[place.Value];
            list.Remove(old);
            if (list.Count == 0)
            {
                place.Key.Remove(place.Value);
            }
        }

        private static bool IsStop(ExecutionReport report)
        {
            return report.OrderType == OrderType.STOP || report.OrderType == OrderType.STOPLIMIT
                || report.OrderType == OrderType.TSTOP || report.OrderType == OrderType.TSTPLMT;
        }

        private static decimal PriceOf(ExecutionReport report)
        {
            return (IsStop(report) ? report.StopPrice : report.Price) / 10000000000m;
        }
    }
}
