/*
 * Row model for the quote grid. Every property is backed by a field written through
 * BindableBase.SetProperty, so a write raises PropertyChanged only when the new value differs from
 * the stored one. Prices, quantities and times are held as ready-to-show strings, while the colour
 * code, tick direction and order quantities are numbers.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Enum;

namespace StockQuote.ViewModels
{
    /// <summary>
    /// One contract's row on the board: the quote fields, the historical volatilities of the two
    /// user-defined subscriptions, and the working quantities and net position summed over the
    /// filtered accounts. The view model writes every field; each change notifies the grid.
    /// </summary>
    public class QuoteItemModel : BindableBase
    {
        /// <summary>
        /// Every string field is null until first written, and a WPF text binding shows null as
        /// empty.
        /// </summary>
        private string contract, contractName, exchange;
        /// <summary>
        /// These are held as text, so the grid shows exactly what the view model formatted, and
        /// SetProperty compares strings: "101.50" after "101.5" counts as a change.
        /// </summary>
        private string lastPrice, ask, bid, askQty, bidQty, netChg, chg, volume, totalVolume, amount;
        private string high, low, updateTime, openingPrice, upperLimitPrice, lowerLimitPrice;
        private string yesterdayClosedPrice, yesterdayTradeVolume, openInterest, yesterdayOpenInterest, tradeStatus;
        /// <summary>
        /// Eleven separate volatility columns, each written and notified on its own, so updating
        /// one does not refresh the others.
        /// </summary>
        private string hv5, hv10, hv20, hv30, hv40, hv60, hv80, hv90, hv120, hv180, hv245;
        /// <summary>
        /// Default 0, which for ColorVolume is the no-side case and for the quantities means
        /// nothing working and no position.
        /// </summary>
        private int colorVolume, workBuys, workSells, position;
        /// <summary>
        /// Holds the enum's zero value until the first update sets it.
        /// </summary>
        private TickUpDownTypeEnum lastTickUpDownType;

        public string Contract { get => contract; set => SetProperty(ref contract, value); }
        public string ContractName { get => contractName; set => SetProperty(ref contractName, value); }
        public string Exchange { get => exchange; set => SetProperty(ref exchange, value); }

        public string LastPrice { get => lastPrice; set => SetProperty(ref lastPrice, value); }
        public string Ask { get => ask; set => SetProperty(ref ask, value); }
        public string Bid { get => bid; set => SetProperty(ref bid, value); }
        public string AskQty { get => askQty; set => SetProperty(ref askQty, value); }
        public string BidQty { get => bidQty; set => SetProperty(ref bidQty, value); }
        public string NetChg { get => netChg; set => SetProperty(ref netChg, value); }
        public string Chg { get => chg; set => SetProperty(ref chg, value); }
        public string Volume { get => volume; set => SetProperty(ref volume, value); }
        public string TotalVolume { get => totalVolume; set => SetProperty(ref totalVolume, value); }
        public string Amount { get => amount; set => SetProperty(ref amount, value); }
        public string High { get => high; set => SetProperty(ref high, value); }
        public string Low { get => low; set => SetProperty(ref low, value); }
        /// <summary>
        /// Also text, so sorting or comparing times needs parsing first.
        /// </summary>
        public string UpdateTime { get => updateTime; set => SetProperty(ref updateTime, value); }
        public string OpeningPrice { get => openingPrice; set => SetProperty(ref openingPrice, value); }
        public string UpperLimitPrice { get => upperLimitPrice; set => SetProperty(ref upperLimitPrice, value); }
        public string LowerLimitPrice { get => lowerLimitPrice; set => SetProperty(ref lowerLimitPrice, value); }
        public string YesterdayClosedPrice { get => yesterdayClosedPrice; set => SetProperty(ref yesterdayClosedPrice, value); }
        public string YesterdayTradeVolume { get => yesterdayTradeVolume; set => SetProperty(ref yesterdayTradeVolume, value); }
        public string OpenInterest { get => openInterest; set => SetProperty(ref openInterest, value); }
        public string YesterdayOpenInterest { get => yesterdayOpenInterest; set => SetProperty(ref yesterdayOpenInterest, value); }
        public string TradeStatus { get => tradeStatus; set => SetProperty(ref tradeStatus, value); }
        /// <summary>1 when the last trade hit the ask, 2 when it hit the bid, else 0.</summary>
        public int ColorVolume { get => colorVolume; set => SetProperty(ref colorVolume, value); }
        /// <summary>
        /// An enum compared by value, so writing the same direction again raises no change
        /// notification.
        /// </summary>
        public TickUpDownTypeEnum LastTickUpDownType { get => lastTickUpDownType; set => SetProperty(ref lastTickUpDownType, value); }

        public string HV5 { get => hv5; set => SetProperty(ref hv5, value); }
        public string HV10 { get => hv10; set => SetProperty(ref hv10, value); }
        public string HV20 { get => hv20; set => SetProperty(ref hv20, value); }
        public string HV30 { get => hv30; set => SetProperty(ref hv30, value); }
        public string HV40 { get => hv40; set => SetProperty(ref hv40, value); }
        public string HV60 { get => hv60; set => SetProperty(ref hv60, value); }
        public string HV80 { get => hv80; set => SetProperty(ref hv80, value); }
        public string HV90 { get => hv90; set => SetProperty(ref hv90, value); }
        public string HV120 { get => hv120; set => SetProperty(ref hv120, value); }
        public string HV180 { get => hv180; set => SetProperty(ref hv180, value); }
        public string HV245 { get => hv245; set => SetProperty(ref hv245, value); }

        /// <summary>
        /// Stored exactly as given; this class does no summing.
        /// </summary>
        public int WorkBuys { get => workBuys; set => SetProperty(ref workBuys, value); }
        public int WorkSells { get => workSells; set => SetProperty(ref workSells, value); }
        public int Position { get => position; set => SetProperty(ref position, value); }
    }
}
