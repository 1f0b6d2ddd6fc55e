/*
 * Models one row of a futures quote grid. A parent row (level 0) carries the symbol's last trade,
 * volume, limits and positions, and child rows (levels 1 to 9) each show one depth level of bid
 * and ask. UpdateQuote drops quotes for any other symbol and writes the bid and ask for the row's
 * level. On parent rows only, it also writes the trade fields plus reference prices captured from
 * the first quote. Child rows listen to their parent's PropertyChanged so they show and hide with
 * its IsExpanded. Most value properties raise change notification only when the value actually
 * changes, so repeated identical quotes cause no UI updates.
 */
using FuturesMarketGrid.DataStruct;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Puzzle.Predefine.Enum;

namespace FuturesMarketGrid.ViewModels
{
    public class QuoteItemModel:ExpanderModel
    {
        private const string NoValueString = "-";

        /// <summary>
        /// 0 marks the parent row; 1 to 9 select which depth level UpdateQuote copies into Bid,
        /// Ask, BidQty and AskQty.
        /// </summary>
        private int quoteLevel = 0;

        public int QuoteLevel { get { return quoteLevel; } }

        private FutureSymbolInfo futureSymbolInfo = null;

        private ExpanderModel parent = null;

        /// <summary>
        /// Symbol, SymbolName, IsHOT, IsParent, HasExpanded and RowTitle compute their value in the
        /// getter; their setters ignore the assigned value and only raise change notification, so
        /// any assignment just refreshes the binding. Symbol and SymbolName are empty on child
        /// rows.
        /// </summary>
        public string Symbol { get { return IsParent&&futureSymbolInfo!=null ? futureSymbolInfo.Symbol : string.Empty; } set { RaisePropertyChanged("Symbol"); } }

        public string SymbolName { get { return IsParent && futureSymbolInfo != null ? futureSymbolInfo.Name : string.Empty; } set { RaisePropertyChanged("SymbolName"); } }

        public string IsHOT { get { return futureSymbolInfo.IsHot ? " *" : string.Empty; } set { RaisePropertyChanged("IsHOT"); } }

        public bool IsParent { get { return quoteLevel == 0; } set { RaisePropertyChanged("IsParent"); } }

        /// <summary>
        /// Only a parent row whose symbol has a QuoteCount above 1 is expandable; for example,
        /// QuoteCount 5 gives true and 1 gives false.
        /// </summary>
        public bool HasExpanded { get { return IsParent ? (futureSymbolInfo != null && futureSymbolInfo.QuoteCount > 1) : false; } set { RaisePropertyChanged("HasExpanded"); } }

        public string RowTitle { get {return  string.Empty; } set { RaisePropertyChanged("RowTitle"); } }

        /// <summary>
        /// Positions for this symbol keyed by Position.Key; the Position property shows the sum of
        /// their quantities.
        /// </summary>
        private readonly Dictionary<string, PositionCache> positionMap = new Dictionary<string, PositionCache>();
        public QuoteItemModel(int quoteLevel, FutureSymbolInfo futureSymbolInfo, ExpanderModel parent)
        {
            this.quoteLevel = quoteLevel;
            this.futureSymbolInfo = futureSymbolInfo;
            this.parent = parent;
            // Rows built with a null parent never follow another row's expansion.
            if (this.parent != null)
            {
                this.parent.PropertyChanged += Parent_PropertyChanged;
            }
            this.Contract = futureSymbolInfo.ContractID;
            this.Symbol = futureSymbolInfo.Symbol;
            this.ContractDisplay = futureSymbolInfo.ClassTypeInfo.GetDisplayClassType();
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsExpanded")
            {
                var expander = sender as ExpanderModel;
                if (expander != null)
                {
                    // A row is visible exactly while its parent is expanded.
                    IsShow = expander.IsExpanded;
                    // An expanded nested parent is collapsed when its own parent collapses, so its
                    // children, which listen to this row through the same handler, are hidden too.
                    if (IsParent && IsExpanded && !expander.IsExpanded)
                    {
                        IsExpanded = false;
                    }
                }
            }
        }

        string contract;
        public string Contract { get { return contract; } set { if (contract == value)return; contract = value; RaisePropertyChanged(); } }

        string contractDisplay;
        public string ContractDisplay { get { return contractDisplay; } set { if (contractDisplay == value)return; contractDisplay = value; RaisePropertyChanged(); } }

        int position;
        /// <summary>
        /// A zero position shows as an empty string rather than "0", so flat rows stay blank; the
        /// working quantities below follow the same rule.
        /// </summary>
        public int Position { get { return position; } set { if (position != value) { position = value; RaisePropertyChanged(); if (position != 0) PositionString = position.ToString(); else PositionString = ""; } } }

        string positionString;
        public string PositionString { get { return positionString; } set { if (positionString != value) { positionString = value; RaisePropertyChanged(); } } }

        string last;
        public string Last { get { return last; } set { if (last != value) { last = value; RaisePropertyChanged(); } } }

        string last_Change;
        public string Last_Change { get { return last_Change; } set { if (last_Change != value) { last_Change = value; RaisePropertyChanged(); } } }

        string netChg;
        public string NetChg { get { return netChg; } set { if (netChg != value) { netChg = value; RaisePropertyChanged(); } } }

        string chg;
        public string Chg { get { return chg; } set { if (chg != value) { chg = value; RaisePropertyChanged(); } } }

        int workingLong;
        public int WorkingLong { get { return workingLong; } set { if (workingLong != value) { workingLong = value; RaisePropertyChanged(); if (workingLong != 0) WorkingLongString = workingLong.ToString(); else WorkingLongString = ""; } } }

        string workingLongString;
        public string WorkingLongString { get { return workingLongString; } set { if (workingLongString != value) { workingLongString = value; RaisePropertyChanged(); } } }

        string bidQty;
        public string BidQty { get { return bidQty; } set { if (bidQty != value) { bidQty = value; RaisePropertyChanged(); } } }

        string bid;
        public string Bid { get { return bid; } set { if (bid != value) { bid = value; RaisePropertyChanged(); } } }

        string ask;
        public string Ask { get { return ask; } set { if (ask != value) { ask = value; RaisePropertyChanged(); } } }

        string askQty;
        public string AskQty { get { return askQty; } set { if (askQty != value) { askQty = value; RaisePropertyChanged(); } } }

        int workingShort;
        public int WorkingShort { get { return workingShort; } set { if (workingShort != value) { workingShort = value; RaisePropertyChanged(); if (workingShort != 0) WorkingShortString = workingShort.ToString(); else WorkingShortString = ""; } } }

        string workingShortString;
        public string WorkingShortString { get { return workingShortString; } set { if (workingShortString != value) { workingShortString = value; RaisePropertyChanged(); } } }

        string volume;
        public string Volume { get { return volume; } set { if (volume != value) { volume = value; RaisePropertyChanged(); } } }

        string totalVolume;
        public string TotalVolume { get { return totalVolume; } set { if (totalVolume != value) { totalVolume = value; RaisePropertyChanged(); } } }

        string settlementPrice;
        public string SettlementPrice { get { return settlementPrice; } set { if (settlementPrice != value) { settlementPrice = value; RaisePropertyChanged(); } } }

        string high;
        public string High { get { return high; } set { if (high != value) { high = value; RaisePropertyChanged(); } } }

        string low;
        public string Low { get { return low; } set { if (low != value) { low = value; RaisePropertyChanged(); } } }

        string updateTime;
        public string UpdateTIme { get { return updateTime; } set { if (updateTime != value) { updateTime = value; RaisePropertyChanged(); } } }

        int _ColorVolume;
        public int ColorVolume
        {
            get { return _ColorVolume; }
            set
            {
                if (_ColorVolume != value)
                {
                    _ColorVolume = value;
                    RaisePropertyChanged();
                }
            }
        }
        /// <summary>
        /// Previous trading price and its text, used to derive Last_Change and ColorTrade2; since
        /// UpdateQuote ignores other symbols, the only key ever stored is this row's own symbol.
        /// </summary>
        public Dictionary<string, long> dict_symbol_tradingPrice = new Dictionary<string, long>();
        public Dictionary<string, string> dict_symbol_tradingPriceString = new Dictionary<string, string>();
        TickUpDownTypeEnum lastUpDownType;

        /// <summary>
        /// Direction of Last, High and Low relative to the reference price, set on each parent-row
        /// quote.
        /// </summary>
        public TickUpDownTypeEnum LastTickUpDownType
        {
            get { return lastUpDownType; }
            set
            {
                if (lastUpDownType == value) return;
                lastUpDownType = value;
                RaisePropertyChanged();
            }
        }

        TickUpDownTypeEnum highUpDownType;

        public TickUpDownTypeEnum HighTickUpDownType
        {
            get { return highUpDownType; }
            set
            {
                if (highUpDownType == value) return;
                highUpDownType = value;
                RaisePropertyChanged();
            }
        }

        TickUpDownTypeEnum lowUpDownType;

        public TickUpDownTypeEnum LowTickUpDownType
        {
            get { return lowUpDownType; }
            set
            {
                if (lowUpDownType == value) return;
                lowUpDownType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Buy sets the long working quantity and Sell the short one; any other BSType value is
        /// ignored.
        /// </summary>
        public void UpdateWorkingOrderQty(BSType bSType, int workingQty)
        {
            switch (bSType)
            {
                case BSType.Buy:
                    WorkingLong = workingQty;
                    break;
                case BSType.Sell:
                    WorkingShort = workingQty;
                    break;
            }
        }

        public void UpdatePosition(Position position)
        {
            // Positions are kept only on the parent row of the matching symbol.
            if (position.Symbol != futureSymbolInfo.Symbol || QuoteLevel != 0) return;
            bool changed = false;
            if (positionMap.ContainsKey(position.Key))
            {
                var cache = positionMap[position.Key];
                // Only a change of Quantity triggers recomputing the total; the long and short
                // sums are refreshed without notification.
                if (cache.Quantity != position.Quantity)
                {
                    cache.Quantity = position.Quantity;
                    changed = true;
                }
                cache.LongQuantity = position.SumLongQty;
                cache.ShortQuantity = position.SumShortQty;
            }
            else
            {
                var cache = new PositionCache();
                cache.Quantity = position.Quantity;
                cache.LongQuantity = position.SumLongQty;
                cache.ShortQuantity = position.SumShortQty;
                cache.Symbol = position.Symbol;
                cache.Key = position.Key;
                positionMap.Add(cache.Key, cache);
                changed = true;
            }
            if (changed)
            {
                // Example: cached keys with Quantity 3 and -1 give Position 2, shown as "2".
                var quantity = positionMap.Values.Sum(x => x.Quantity);
                Position = quantity;
            }
        }

        /// <summary>
        /// Clears positions and working quantities; the zeros display as empty strings.
        /// </summary>
        public void RemovePosition()
        {
            positionMap.Clear();
            WorkingLong = 0;
            WorkingShort = 0;
            Position = 0;
        }

        string yesterdayOpenInterest;
        public string YesterdayOpenInterest
        {
            get { return yesterdayOpenInterest; }
            set
            {
                if (yesterdayOpenInterest == value) return;
                yesterdayOpenInterest = value;
                RaisePropertyChanged();
            }
        }

        string openInterest;
        public string OpenInterest
        {
            get { return openInterest; }
            set
            {
                if (openInterest != value)
                {
                    openInterest = value;
                    RaisePropertyChanged();
                }
            }
        }

        string openingPrice;
        public string OpeningPrice
        {
            get { return openingPrice; }
            set
            {
                if (openingPrice == value) return;
                openingPrice = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Numeric opening price set together with OpeningPrice on the first quote; it raises no
        /// change notification.
        /// </summary>
        public long OpeningPriceLong { get; set; }

        string upperLimitPrice;
        public string UpperLimitPrice
        {
            get { return upperLimitPrice; }
            set
            {
                if (upperLimitPrice == value) return;
                upperLimitPrice = value;
                RaisePropertyChanged();
            }
        }

        string lowerLimitPrice;
        public string LowerLimitPrice
        {
            get { return lowerLimitPrice; }
            set
            {
                if (lowerLimitPrice == value) return;
                lowerLimitPrice = value;
                RaisePropertyChanged();
            }
        }

        string yesterdaySettlementPrice;
        public string YesterdaySettlementPrice
        {
            get { return yesterdaySettlementPrice; }
            set
            {
                if (yesterdaySettlementPrice == value) return;
                yesterdaySettlementPrice = value;
                RaisePropertyChanged();
            }
        }

        string yesterdayClosedPrice;
        public string YesterdayClosedPrice
        {
            get { return yesterdayClosedPrice; }
            set
            {
                if (yesterdayClosedPrice == value) return;
                yesterdayClosedPrice = value;
                RaisePropertyChanged();
            }
        }
        public long YesterdayClosedPriceLong { get; set; }

        string yesterdayTradeVolume;
        public string YesterdayTradeVolume
        {
            get { return yesterdayTradeVolume; }
            set
            {
                if (yesterdayTradeVolume == value) return;
                yesterdayTradeVolume = value;
                RaisePropertyChanged();
            }
        }

        string beginDate;
        public string BeginDate
        {
            get { return beginDate; }
            set
            {
                if (beginDate == value) return;
                beginDate = value;
                RaisePropertyChanged();
            }
        }

        string endDate;
        public string EndDate
        {
            get { return endDate; }
            set
            {
                if (endDate == value) return;
                endDate = value;
                RaisePropertyChanged();
            }
        }

        string tradeStatus;
        public string TradeStatus
        {
            get { return tradeStatus; }
            set
            {
                if (tradeStatus == value) return;
                tradeStatus = value;
                RaisePropertyChanged();
            }
        }

        int _ColorTrade2;
        public int ColorTrade2
        {
            get { return _ColorTrade2; }
            set
            {
                if (_ColorTrade2 == value) return;
                _ColorTrade2 = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Cleared by the first quote that reaches the parent-row section; child rows return before
        /// it and never read it.
        /// </summary>
        bool firstQuote = true;
        public void UpdateQuote(Puzzle.Predefine.Domains.Services.Quote.QuoteData quoteData)
        {
            if (quoteData.Symbol != futureSymbolInfo.Symbol) return;
            // Level 0 takes the best bid and ask fields, and levels 1 to 9 take the depth fields
            // with the same number; any other level leaves Bid and Ask unchanged.
            switch (quoteLevel)
            {
                case 0:
                    {
                        Ask = quoteData.AskString;
                        Bid = quoteData.BidString;
                        AskQty = quoteData.AskVolume.ToString();
                        BidQty = quoteData.BidVolume.ToString();
                    }
                    break;
                case 1:
                    {
                        Ask = quoteData.Ask1String;
                        Bid = quoteData.Bid1String;
                        AskQty = quoteData.AskVolume1.ToString();
                        BidQty = quoteData.BidVolume1.ToString();
                    }
                    break;
                case 2:
                    {
                        Ask = quoteData.Ask2String;
                        Bid = quoteData.Bid2String;
                        AskQty = quoteData.AskVolume2.ToString();
                        BidQty = quoteData.BidVolume2.ToString();
                    }
                    break;
                case 3:
                    {
                        Ask = quoteData.Ask3String;
                        Bid = quoteData.Bid3String;
                        AskQty = quoteData.AskVolume3.ToString();
                        BidQty = quoteData.BidVolume3.ToString();
                    }
                    break;
                case 4:
                    {
                        Ask = quoteData.Ask4String;
                        Bid = quoteData.Bid4String;
                        AskQty = quoteData.AskVolume4.ToString();
                        BidQty = quoteData.BidVolume4.ToString();
                    }
                    break;
                case 5:
                    {
                        Ask = quoteData.Ask5String;
                        Bid = quoteData.Bid5String;
                        AskQty = quoteData.AskVolume5.ToString();
                        BidQty = quoteData.BidVolume5.ToString();
                    }
                    break;
                case 6:
                    {
                        Ask = quoteData.Ask6String;
                        Bid = quoteData.Bid6String;
                        AskQty = quoteData.AskVolume6.ToString();
                        BidQty = quoteData.BidVolume6.ToString();
                    }
                    break;
                case 7:
                    {
                        Ask = quoteData.Ask7String;
                        Bid = quoteData.Bid7String;
                        AskQty = quoteData.AskVolume7.ToString();
                        BidQty = quoteData.BidVolume7.ToString();
                    }
                    break;
                case 8:
                    {
                        Ask = quoteData.Ask8String;
                        Bid = quoteData.Bid8String;
                        AskQty = quoteData.AskVolume8.ToString();
                        BidQty = quoteData.BidVolume8.ToString();
                    }
                    break;
                case 9:
                    {
                        Ask = quoteData.Ask9String;
                        Bid = quoteData.Bid9String;
                        AskQty = quoteData.AskVolume9.ToString();
                        BidQty = quoteData.BidVolume9.ToString();
                    }
                    break;
            }
            // Child rows stop here; trade, volume and session fields are kept only on the parent
            // row.
            if (quoteLevel != 0) return;
            Last = quoteData.TradingPriceString;
            var last_Change = "";
            // p receives the previous trading price and n is the new one.
            long p = 0, n = quoteData.TradingPrice;
            var lastColor = -1;
            var last = Last;
            // "-" means no price and is treated as empty, so the suffix comparison below works
            // only on real price text.
            if (last == "-") last = "";
            // A non-positive trading price is neither compared nor remembered, so the next valid
            // price is compared against the last valid one.
            if (n > 0) {
                if (dict_symbol_tradingPrice.TryGetValue(quoteData.Symbol, out p))
                {
                    var delta = n - p;
                    // lastColor 1 means the price rose and 2 that it fell; -1 leaves ColorTrade2
                    // as it was.
                    if (delta > 0) lastColor = 1;
                    else if (delta < 0) lastColor = 2;
                    if (delta != 0)
                    {
                        var lastS = "";
                        dict_symbol_tradingPriceString.TryGetValue(quoteData.Symbol, out lastS);
                        if (lastS == "-") lastS = "";
                        var len1 = last.Length;
                        var len2 = lastS.Length;
                        var idx = -1;
                        // For strings of equal length, the changed part starts at the first
                        // differing character: "3521.0" followed by "3524.0" gives index 3 and the
                        // change text "4.0". A change in length marks the whole string as changed.
                        if (len1 == len2) {
                            var arr1 = last.ToArray();
                            var arr2 = lastS.ToArray();
                            for (int i = 0; i < len1; ++i) {
                                if(arr1[i] != arr2[i])
                                {
                                    idx = i;
                                    break;
                                }
                            }
                        } else {
                            idx = 0;
                        }
                        // If the numbers differ but the strings are identical, idx stays -1 and no
                        // change text is produced.
                        if (idx >= 0) last_Change = last.Substring(idx);
                    }
                }
                // Remembered for the next quote's comparison.
                dict_symbol_tradingPrice[quoteData.Symbol] = quoteData.TradingPrice;
                dict_symbol_tradingPriceString[quoteData.Symbol] = quoteData.TradingPriceString;
            }
            if (last_Change != "" && !last.EndsWith(last_Change)) last_Change = "";
            // An empty result keeps the previous Last_Change instead of clearing it.
            if (!String.IsNullOrEmpty(last_Change)) Last_Change = last_Change;
            if (lastColor >= 0) ColorTrade2 = lastColor;
            NetChg = quoteData.ChangeString;
            Chg = quoteData.ChangePercentString;
            // A negative TradeQuantity is shown as "-".
            Volume = quoteData.TradeQuantity < 0 ? "-" : quoteData.TradeQuantity.ToString();
            // With type 2 only the last argument, FlagOfBuySell, decides the result: flag 2 gives
            // 1, flag 1 gives 2, anything else gives 0.
            ColorVolume = getColorType(2, quoteData.TradingPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.FlagOfBuySell);
            TotalVolume = quoteData.TradeVolume == Int64.MinValue ? "-" : quoteData.TradeVolume.ToString();
            SettlementPrice = quoteData.SettlementPriceString;
            High = quoteData.HighPriceString;
            Low = quoteData.LowPriceString;
            UpdateTIme = quoteData.FilledTimeString;
            // Last, High and Low are each compared as text with the reference price; see
            // CheckIsUp.
            LastTickUpDownType = CheckIsUp(Last, quoteData.ReferencePriceString);
            HighTickUpDownType = CheckIsUp(High, quoteData.ReferencePriceString);
            LowTickUpDownType = CheckIsUp(Low, quoteData.ReferencePriceString);
            OpenInterest = GetGoodLong(quoteData.OpenInterest);

            // Opening price, limits, yesterday's figures and the date range are taken once from
            // the first quote on this row and are not refreshed by later quotes;
            // YesterdaySettlementPrice is taken from the reference price.
            if (firstQuote)
            {
                firstQuote = false;

                OpeningPriceLong = quoteData.OpeningPrice;
                OpeningPrice = quoteData.OpeningPriceString;
                UpperLimitPrice = quoteData.UpperLimitPriceString;
                LowerLimitPrice = quoteData.LowerLimitPriceString;
                YesterdaySettlementPrice = quoteData.ReferencePriceString;
                YesterdayClosedPrice = quoteData.YClosedPriceString;
                YesterdayClosedPriceLong = quoteData.YClosedPrice;
                YesterdayTradeVolume = GetGoodLong(quoteData.YTradeVolume);
                YesterdayOpenInterest = GetGoodLong(quoteData.YOpenInterest);
                // A zero date shows as an empty string.
                BeginDate = quoteData.BeginDate == 0 ? string.Empty : quoteData.BeginDate.ToString();
                EndDate = quoteData.EndDate == 0 ? string.Empty : quoteData.EndDate.ToString();
            }
            // Trade status is refreshed on every parent-row quote, unlike the once-only fields
            // above.
            TradeStatus = quoteData.TradeStatusString;
        }

        /// <summary>
        /// Int64.MinValue marks a missing value and becomes "-"; any other number, including zero
        /// and negatives, is printed as it is.
        /// </summary>
        private string GetGoodLong(long value)
        {
            if (value == Int64.MinValue)
            {
                return "-";
            }
            else
            {
                return value.ToString();
            }
        }
        /// <summary>
        /// Parses both texts as decimals in the current culture. If either fails to parse, for
        /// example "-" or empty, the result is SameTick, as it is for equal values. Example: "3530"
        /// against "3520" gives UpTick.
        /// </summary>
        private TickUpDownTypeEnum CheckIsUp(string newPriceString, string oldPriceString)
        {
            decimal vnow, vold;
            if (decimal.TryParse(newPriceString, out vnow) && decimal.TryParse(oldPriceString, out vold))
            {
                if (vnow > vold)
                {
                    return TickUpDownTypeEnum.UpTick;
                }
                else if (vnow < vold)
                {
                    return TickUpDownTypeEnum.DownTick;
                }
            }
            return TickUpDownTypeEnum.SameTick;

        }


        /// <summary>
        /// Returns a color code: 1 above reference, 2 below, 3 at or above upper, 4 at or below
        /// lower, 0 otherwise. Type 0 compares only with reference, treating a zero value as 0.
        /// Type 1 returns 0 for a zero value or a value equal to reference before checking the
        /// limits. Type 2 ignores the prices and reads lower as a flag.
        /// </summary>
        private int getColorType(int type, long value, long reference, long upper, long lower) {
            if (type == 0) {
                if (value == 0
                    || value == reference) return 0;
                if (value > reference) return 1;
                if (value < reference) return 2;;
            } else if (type == 1) {
                if (value == 0) return 0;
                if (value == reference) return 0;
                if (value >= upper) return 3;
                if (value <= lower) return 4;
                if (value > reference) return 1;
                if (value < reference) return 2;
            } else if (type == 2) {
                if (lower == 2) return 1;
                if (lower == 1) return 2;
                return 0;
            }
            return 0;
        }
    }
}
