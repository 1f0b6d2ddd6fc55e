using System;

namespace TimeAndSales.DataStruct
{
    /// <summary>
    /// One row of the tape. Original* are the feed's raw integers, Price the feed's text. The rows
    /// are linked in time: NextNode is the later trade, PreviousNode the earlier one. PriceColor is
    /// 1 at or below the bid, 2 at or above the ask, else 0; PriceGroup alternates 0/1 with each
    /// price change.
    /// </summary>
    public class TimeSalesData
    {
        public DateTime FilledDatetime { get; set; }

        public string Price { get; set; }

        public long OriginalPrice { get; set; }

        public long OriginalAsk { get; set; }

        public long OriginalBid { get; set; }

        public long Qty { get; set; }

        public string Symbol { get; set; }

        public TimeSalesData NextNode { get; set; }

        public TimeSalesData PreviousNode { get; set; }

        public int PriceColor { get; set; }

        public int PriceGroup { get; set; }
    }
}
