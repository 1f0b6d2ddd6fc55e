/*
 * Keeps a summary row that totals the PositionViewData rows added to it, storing them by Key in a
 * dictionary that also serves as the lock for all work. Add, Remove and Clear each queue their
 * change with Task.Run, so the change may not yet be applied when they return, and queued calls
 * are not guaranteed to run in call order. While a row is stored, its PropertyChanged is
 * subscribed, and a change to one of the summed properties recomputes every total under the same
 * lock. SumAll writes the totals into the inherited display properties, counting only rows whose
 * IsCalculation is true.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PositionModule.DataStruct
{
    class SummaryPositionViewData : DetailPositionViewData
    {
        public override bool IsTopMost => true;

        /// <summary>
        /// Rows are keyed by PositionViewData.Key, so at most one row per key is summed. The same
        /// dictionary is the lock object for every change and recomputation.
        /// </summary>
        Dictionary<string, PositionViewData> dictionary = new Dictionary<string, PositionViewData>();
        /// <summary>
        /// The constructor blanks the inherited display strings, so columns that SumAll does not
        /// fill stay empty on the summary row.
        /// </summary>
        public SummaryPositionViewData(IQuoteService quoteService, IOrderService orderService)
            : base(quoteService, orderService, string.Empty, null)
        {
            IsShowDetail = false;

            ShowAccount = "";
            ProductShowName = "";
            SymbolType = default(SymbolType);
            Exchange = "";
            SumLongQtyString = "";
            SumShortQtyString = "";
            TodayQtyString = "";
            TodayBuyQtyString = "";
            TodaySellQtyString = "";
            TodayLongQtyString = "";
            TodayShortQtyString = "";
            YesterdayLongQtyString = "";
            YesterdayShortQtyString = "";
            CoveredString = "";
            AveragePriceString = "";
            BidString = "";
            AskString = "";
            BidVolumeString = "";
            AskVolumeString = "";
            LongAvailableString = "";
            ShortAvailableString = "";
            MidPriceString = "";
            OpenPriceString = "";
            LongAvgPriceString = "";
            ShortAvgPriceString = "";
            FloatProfitByDatePercentString = "";
            FloatProfitByTradePercentString = "";
            MarketPriceString = "";
            TradingPriceString = "";
            ChangePercentString = "";
            UsedMarginString = "";
            FrozenMarginString = "";
            CommissionString = "";
            OpenVolumeString = "";
            CloseVolumeString = "";
            OpenAmountString = "";
            CloseAmountString = "";
            Currency = "";
            TransactionTimeString = "";
            LongOpenPriceString = "";
            ShortOpenPriceString = "";
            HedgeFlag = "";
        }

        public void Clear()
        {
            // Handlers are detached before clearing so removed rows stop triggering sums. Clear
            // does not call SumAll, so the totals keep their last values until a later Add
            // recomputes them.
            Task.Run(() =>
            {
                lock (dictionary)
                {
                    foreach (PositionViewData positionViewData in dictionary.Values)
                    {
                        positionViewData.PropertyChanged -= PositionViewData_PropertyChanged;
                    }
                    dictionary.Clear();
                }
            });
        }

        public void Add(PositionViewData positionViewData)
        {
            Task.Run(() =>
            {
                lock (dictionary)
                {
                    // A second row with a key already present is ignored, so its handler is never
                    // attached twice and the row is never summed twice.
                    if (!dictionary.ContainsKey(positionViewData.Key))
                    {
                        positionViewData.PropertyChanged += PositionViewData_PropertyChanged;
                        dictionary.Add(positionViewData.Key, positionViewData);
                        SumAll();
                    }
                }
            });
        }

        public void Remove(PositionViewData positionViewData)
        {
            Task.Run(() =>
            {
                lock (dictionary)
                {
                    // Removing a key that is not stored does nothing; otherwise the totals are
                    // recomputed without that row.
                    if (dictionary.ContainsKey(positionViewData.Key))
                    {
                        positionViewData.PropertyChanged -= PositionViewData_PropertyChanged;
                        dictionary.Remove(positionViewData.Key);
                        SumAll();
                    }
                }
            });
        }

        private void PositionViewData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The handler runs on the thread pool and recomputes only for properties that feed
            // SumAll. IsCalculation is listed because it decides whether a row is counted.
            Task.Run(() =>
            {
                lock (dictionary)
                {
                    switch (e.PropertyName)
                    {
                        case "YesterdayQty":
                        case "TodayBuyQty":
                        case "TodaySellQty":
                        case "Quantity":
                        case "FloatProfitByDate":
                        case "FloatProfitByTrade":
                        case "TodayProfit":
                        case "TodayTotalQty":
                        case "TodayNetQty":
                        case "WorkingLong":
                        case "WorkingShort":
                        case "CloseProfitByDate":
                        case "CloseProfitByTrade":
                        case "IsCalculation":
                            SumAll();
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// SumAll takes no lock itself, and each caller here already holds the dictionary lock.
        /// With an empty dictionary every total is 0.
        /// </summary>
        private void SumAll()
        {
            int yesterdayQty = 0;
            int todayBuyQty = 0;
            int todaySellQty = 0;
            int quantity = 0;
            decimal floatProfitByDate = 0;
            decimal floatProfitByTrade = 0;
            decimal todayProfit = 0;
            int todayTotalQty = 0;
            int todayNetQty = 0;
            int workingLong = 0;
            int workingShort = 0;
            decimal closeProfitByDate = 0;
            decimal closeProfitByTrade = 0;
            // For example, rows with IsCalculation true and Quantity 3 and -1, plus a row with
            // IsCalculation false and Quantity 5, give QuantityString "2".
            foreach (PositionViewData positionViewData in dictionary.Values.Where(x => x.IsCalculation))
            {
                yesterdayQty += positionViewData.YesterdayQty;
                todayBuyQty += positionViewData.TodayBuyQty;
                todaySellQty += positionViewData.TodaySellQty;
                quantity += positionViewData.Quantity;
                floatProfitByDate += positionViewData.FloatProfitByDate;
                floatProfitByTrade += positionViewData.FloatProfitByTrade;
                todayProfit += positionViewData.TodayProfit;
                todayTotalQty += positionViewData.TodayTotalQty;
                todayNetQty += positionViewData.TodayNetQty;
                workingLong += positionViewData.WorkingLong;
                workingShort += positionViewData.WorkingShort;
                closeProfitByDate += positionViewData.CloseProfitByDate;
                closeProfitByTrade += positionViewData.CloseProfitByTrade;
            }
            YesterdayQtyString = yesterdayQty.ToString();
            TodayBuyQtyString = todayBuyQty.ToString();
            TodaySellQtyString = todaySellQty.ToString();
            QuantityString = quantity.ToString();
            // Only the two float profit totals are also kept as decimals. The remaining money
            // totals exist only as display strings, formatted by
            // orderService.TCoreConvertToDisplay with this row's Symbol and 2.
            FloatProfitByDate = floatProfitByDate;
            FloatProfitByTrade = floatProfitByTrade;
            FloatProfitByDateString = orderService.TCoreConvertToDisplay(Symbol, floatProfitByDate, 2);
            FloatProfitByTradeString = orderService.TCoreConvertToDisplay(Symbol, floatProfitByTrade, 2);
            TodayProfitString = orderService.TCoreConvertToDisplay(Symbol, todayProfit, 2);
            TodayTotalQtyString = todayTotalQty.ToString();
            TodayNetQtyString = todayNetQty.ToString();
            WorkingLongString = workingLong.ToString();
            WorkingShortString = workingShort.ToString();
            CloseProfitByDateString = orderService.TCoreConvertToDisplay(Symbol, closeProfitByDate, 2);
            CloseProfitByTradeString = orderService.TCoreConvertToDisplay(Symbol, closeProfitByTrade, 2);
        }
    }
}
