/*
 * Holds one row of a position grid as a bindable view model: many change-notifying properties,
 * most kept both as display text that starts at "-" and as a raw number. When built with a
 * non-empty key, the row subscribes to the quote service and the order service. Each quote or
 * position event is queued onto one task chain, so this row's updates run one at a time, in
 * arrival order, on the thread pool. Position events whose Key matches fill the fields through
 * Update, which also sets Symbol; quotes are then accepted only for that symbol and drive the
 * bid/ask text plus the changed-digit highlight and up/down colour worked out by
 * GetTradingPriceStyle and GetMidPriceStyle.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace PositionModule.DataStruct
{
    /// <summary>
    /// Implements IDisposable because the constructor may attach handlers to service events. Those
    /// subscriptions keep a reference to this row, so a row dropped without Dispose stays reachable
    /// from the services and keeps running its handlers.
    /// </summary>
    public class PositionViewData : BindableBase, IDisposable
    {
        #region global
        /// <summary>
        /// Set from SynchronizationContext.Current in the constructor, so it is the context of
        /// whichever thread creates the row, or null if that thread has none.
        /// </summary>
        protected readonly System.Threading.SynchronizationContext synchronizationContext;//UI线程
        /// <summary>用索引的方式查找获取对应的属性</summary>
        public object this[string propertyName]
        {
            // Looks the name up on PositionViewData's own public properties through reflection, so
            // a property declared only in a subclass is not found. An unknown name makes
            // GetProperty return null, and the following GetValue call then throws
            // NullReferenceException. Case must match exactly, for example "QuantityString" and
            // not "quantitystring".
            get { return typeof(PositionViewData).GetProperty(propertyName).GetValue(this, null); }
            // Same lookup as the getter. Setting a get-only property such as IsTopMost throws from
            // SetValue, and a value of the wrong type fails the conversion inside SetValue. A
            // successful set goes through the property's own setter, so change notification still
            // fires.
            set { typeof(PositionViewData).GetProperty(propertyName).SetValue(this, value, null); }
        }

        /// <summary>
        /// Starts as an empty string rather than the "-" placeholder used by the data fields, so a
        /// row with no title shows a blank first cell.
        /// </summary>
        string rowTitle = string.Empty;
        /// <summary>列第一个字段的标题</summary>
        public string RowTitle
        {
            get { return rowTitle; }
            set
            {
                // Every setter in this class has this shape: an equality check returns early, so
                // PropertyChanged is raised only when the stored value really changes.
                // RaisePropertyChanged() with no argument takes the property name from the calling
                // member. As a result, an Update with identical data raises no events at all.
                if (rowTitle == value) return;
                rowTitle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>置顶行</summary>
        public virtual bool IsTopMost { get; } = false;

        /// <summary>
        /// Starts true, as isShow does, so a newly built row is both included and visible until a
        /// caller turns one of them off.
        /// </summary>
        bool isCalculation = true;
        /// <summary>是否参与计算</summary>
        public bool IsCalculation
        {
            get { return isCalculation; }
            set
            {
                if (isCalculation == value) return;
                isCalculation = value;
                RaisePropertyChanged();
            }
        }

        bool isShow = true;
        /// <summary>是否显示</summary>
        public bool IsShow
        {
            get { return isShow; }
            set
            {
                if (isShow == value) return;
                isShow = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Assigned only when the constructor receives a non-null object. The row reads and writes
        /// the flag through this object instead of keeping its own copy, so several rows given the
        /// same object all see one value.
        /// </summary>
        private readonly global::PositionModule.Interface.IIsShowSummaryRow isShowSummaryRow;
        /// <summary>是否显示汇总行</summary>
        public bool IsShowSummaryRow
        {
            // Reads false when no object was supplied, so a row built without one never reports
            // the summary row as shown.
            get { return isShowSummaryRow != null && isShowSummaryRow.IsShowSummaryRow; }
            set
            {
                // Writes straight into the shared object and raises nothing here. The
                // PropertyChanged for IsShowSummaryRow comes back through
                // IsShowSummaryRow_PropertyChanged once the object itself announces the change.
                // Without an object, the assignment is ignored.
                if (isShowSummaryRow == null || isShowSummaryRow.IsShowSummaryRow == value) return;
                isShowSummaryRow.IsShowSummaryRow = value;
            }
        }

        #endregion


        /// <summary>委托时，填写数据标识</summary>
        public string Key { get; private set; }

        SymbolType symbolType;
        /// <summary>品种类型</summary>
        public SymbolType SymbolType
        {
            get { return symbolType; }
            set
            {
                if (symbolType == value) return;
                symbolType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Stays Undefined until the first Update copies the position's buy/sell side.
        /// </summary>
        BSType bsType = BSType.Undefined;
        /// <summary>买卖类型</summary>
        public BSType BSType
        {
            get { return bsType; }
            set
            {
                if (bsType == value) return;
                bsType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Serves as the match key for incoming quotes in OnQuoteData, for working quantities in
        /// UpdateWorkingQty and for removal in OnPositionRemove. It keeps the "-" placeholder until
        /// Update copies position.Symbol, so quotes for real symbols are ignored before the first
        /// matching position arrives.
        /// </summary>
        string symbol = "-";
        /// <summary>委托合约全称 = 合约代码(Security) + 合约年月(Month) + CallPut + Strike</summary>
        public string Symbol
        {
            get { return symbol; }
            set
            {
                if (symbol == value) return;
                symbol = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// UpdateWorkingQty does not read this property. It rebuilds the same BrokerID-AccountID
        /// shape from BrokerID and AccountID when it checks an incoming account.
        /// </summary>
        string showAccount = "-";
        /// <summary>显示帐号,内容格式 = BrokerID-AccountID</summary>
        public string ShowAccount
        {
            get { return showAccount; }
            set
            {
                if (showAccount == value) return;
                showAccount = value;
                RaisePropertyChanged();
            }
        }

        string productShowName = "-";
        /// <summary>品种显示名称</summary>
        public string ProductShowName
        {
            get { return productShowName; }
            set
            {
                if (productShowName == value) return;
                productShowName = value;
                RaisePropertyChanged();
            }
        }

        string exchange = "-";
        /// <summary>交易所ID</summary>
        public string Exchange
        {
            get { return exchange; }
            set
            {
                if (exchange == value) return;
                exchange = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Every *String property is ready-formatted text copied from Position or QuoteData. The
        /// "-" default is the placeholder shown until the first update fills it.
        /// </summary>
        string averagePriceString = "-";
        /// <summary>持仓均价，持仓数量还对应的持仓总价，不含手续费</summary>
        public string AveragePriceString
        {
            get { return averagePriceString; }
            set
            {
                if (averagePriceString == value) return;
                averagePriceString = value;
                RaisePropertyChanged();
            }
        }

        string openPriceString = "-";
        /// <summary>开仓均价，持仓数量还对应的开仓总价，不含手续费</summary>
        public string OpenPriceString
        {
            get { return openPriceString; }
            set
            {
                if (openPriceString == value) return;
                openPriceString = value;
                RaisePropertyChanged();
            }
        }

        string longAvgPriceString = "-";
        /// <summary>多头持仓均价</summary>
        public string LongAvgPriceString
        {
            get { return longAvgPriceString; }
            set
            {
                if (longAvgPriceString == value) return;
                longAvgPriceString = value;
                RaisePropertyChanged();
            }
        }

        string shortAvgPriceString = "-";
        /// <summary>空头持仓均价</summary>
        public string ShortAvgPriceString
        {
            get { return shortAvgPriceString; }
            set
            {
                if (shortAvgPriceString == value) return;
                shortAvgPriceString = value;
                RaisePropertyChanged();
            }
        }

        string floatProfitByDateString = "-";
        /// <summary>盯市浮动盈亏</summary>
        public string FloatProfitByDateString
        {
            get { return floatProfitByDateString; }
            set
            {
                if (floatProfitByDateString == value) return;
                floatProfitByDateString = value;
                RaisePropertyChanged();
            }
        }

        string floatProfitByDatePercentString = "-";
        /// <summary>盯市浮动盈亏占比</summary>
        public string FloatProfitByDatePercentString
        {
            get { return floatProfitByDatePercentString; }
            set
            {
                if (floatProfitByDatePercentString == value) return;
                floatProfitByDatePercentString = value;
                RaisePropertyChanged();
            }
        }

        string floatProfitByTradeString = "-";
        /// <summary>逐笔浮动盈亏</summary>
        public string FloatProfitByTradeString
        {
            get { return floatProfitByTradeString; }
            set
            {
                if (floatProfitByTradeString == value) return;
                floatProfitByTradeString = value;
                RaisePropertyChanged();
            }
        }

        string floatProfitByTradePercentString = "-";
        /// <summary>逐笔浮动盈亏占比</summary>
        public string FloatProfitByTradePercentString
        {
            get { return floatProfitByTradePercentString; }
            set
            {
                if (floatProfitByTradePercentString == value) return;
                floatProfitByTradePercentString = value;
                RaisePropertyChanged();
            }
        }

        string marketPriceString = "-";
        /// <summary>参考市值</summary>
        public string MarketPriceString
        {
            get { return marketPriceString; }
            set
            {
                if (marketPriceString == value) return;
                marketPriceString = value;
                RaisePropertyChanged();
            }
        }

        string usedMarginString = "-";
        /// <summary>当前占用保证金</summary>
        public string UsedMarginString
        {
            get { return usedMarginString; }
            set
            {
                if (usedMarginString == value) return;
                usedMarginString = value;
                RaisePropertyChanged();
            }
        }

        string frozenMarginString = "-";
        /// <summary>当前冻结保证金</summary>
        public string FrozenMarginString
        {
            get { return frozenMarginString; }
            set
            {
                if (frozenMarginString == value) return;
                frozenMarginString = value;
                RaisePropertyChanged();
            }
        }

        string commissionString = "-";
        /// <summary>交易费用</summary>
        public string CommissionString
        {
            get { return commissionString; }
            set
            {
                if (commissionString == value) return;
                commissionString = value;
                RaisePropertyChanged();
            }
        }

        string closeProfitByDateString = "-";
        /// <summary>盯市平仓盈亏</summary>
        public string CloseProfitByDateString
        {
            get { return closeProfitByDateString; }
            set
            {
                if (closeProfitByDateString == value) return;
                closeProfitByDateString = value;
                RaisePropertyChanged();
            }
        }

        string closeProfitByTradeString = "-";
        /// <summary>逐笔平仓盈亏</summary> 
        public string CloseProfitByTradeString
        {
            get { return closeProfitByTradeString; }
            set
            {
                if (closeProfitByTradeString == value) return;
                closeProfitByTradeString = value;
                RaisePropertyChanged();
            }
        }

        string todayProfitString = "-";
        /// <summary>当日盈亏</summary>
        public string TodayProfitString
        {
            get { return todayProfitString; }
            set
            {
                if (todayProfitString == value) return;
                todayProfitString = value;
                RaisePropertyChanged();
            }
        }

        string currency = "-";
        /// <summary>币种</summary>
        public string Currency
        {
            get { return currency; }
            set
            {
                if (currency == value) return;
                currency = value;
                RaisePropertyChanged();
            }
        }

        string hedgeFlag = "-";
        /// <summary>投机套保标志</summary>
        public string HedgeFlag
        {
            get { return hedgeFlag; }
            set
            {
                if (hedgeFlag == value) return;
                hedgeFlag = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Joined with AccountID in UpdateWorkingQty. For example, BrokerID "B" and AccountID "7"
        /// must arrive there as acct "B-7" for the working quantity to apply to this row.
        /// </summary>
        string brokerID = "-";
        /// <summary>经纪公司ID</summary>
        public string BrokerID
        {
            get { return brokerID; }
            set
            {
                if (brokerID == value) return;
                brokerID = value;
                RaisePropertyChanged();
            }
        }

        string accountID = "-";
        /// <summary>帐号ID</summary>
        public string AccountID
        {
            get { return accountID; }
            set
            {
                if (accountID == value) return;
                accountID = value;
                RaisePropertyChanged();
            }
        }

        string transactionTimeString = "-";
        /// <summary>最后成交时间</summary>
        public string TransactionTimeString
        {
            get { return transactionTimeString; }
            set
            {
                if (transactionTimeString == value) return;
                transactionTimeString = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Assigned from each matching quote before GetTradingPriceStyle runs. That method then
        /// checks whether the kept highlight is still the tail of this text.
        /// </summary>
        string tradingPriceString = "-";
        /// <summary>最新成交价，(包含精度和有小数点格式)</summary>
        public string TradingPriceString
        {
            get { return tradingPriceString; }
            set
            {
                if (tradingPriceString == value) return;
                tradingPriceString = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Holds the trailing part of TradingPriceString that changed on the last price move, for
        /// example "75" when the price went from "3521.50" to "3521.75". It starts null, not "-",
        /// and is set to "" when the quote's price text is "-" or empty.
        /// </summary>
        string _TradingPriceChange;
        /// <summary>成交价变化心价格字符</summary>
        public string TradingPriceChange
        {
            get { return _TradingPriceChange; }
            set
            {
                if (_TradingPriceChange == value) return;
                _TradingPriceChange = value;
                RaisePropertyChanged();
            }
        }

        string changePercentString = "-";
        /// <summary>成交涨跌百分比</summary>
        public string ChangePercentString
        {
            get { return changePercentString; }
            set
            {
                if (changePercentString == value) return;
                changePercentString = value;
                RaisePropertyChanged();
            }
        }

        string bidString = "-";
        /// <summary>买价</summary>
        public string BidString
        {
            get { return bidString; }
            set
            {
                if (bidString == value) return;
                bidString = value;
                RaisePropertyChanged();
            }
        }

        string askString = "-";
        /// <summary>卖价</summary>
        public string AskString
        {
            get { return askString; }
            set
            {
                if (askString == value) return;
                askString = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// GetMidPriceStyle reads this property as the current mid text, so the quote handler must
        /// assign it before that method runs.
        /// </summary>
        string midPriceString = "-";
        /// <summary>中间价</summary>
        public string MidPriceString
        {
            get { return midPriceString; }
            set
            {
                if (midPriceString == value) return;
                midPriceString = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Same role as TradingPriceChange, for the mid price: the changed tail of MidPriceString,
        /// or "" when there is no mid price text.
        /// </summary>
        string _MidPriceChange;
        /// <summary>中间价变化心价格字符</summary>
        public string MidPriceChange
        {
            get { return _MidPriceChange; }
            set
            {
                if (_MidPriceChange == value) return;
                _MidPriceChange = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set by GetTradingPriceStyle: 1 after a rise, 2 after a fall, and 0 when the quote has no
        /// price text. On an unchanged price it keeps its last value, so a row stays coloured for
        /// the direction of its most recent move.
        /// </summary>
        int _ColorTrade2 = 0;
        /// <summary>成交价变化颜色</summary>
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
        /// Same scheme as ColorTrade2, driven by the mid price in GetMidPriceStyle.
        /// </summary>
        int _ColorTrade3 = 0;
        /// <summary>中间价变化颜色</summary>
        public int ColorTrade3
        {
            get { return _ColorTrade3; }
            set
            {
                if (_ColorTrade3 == value) return;
                _ColorTrade3 = value;
                RaisePropertyChanged();
            }
        }

        string positionLeverageRatioString = "-";
        /// <summary>持仓杠杆 = （持仓总价或起始理论价值） / 用户账户可用现金</summary>
        public string PositionLeverageRatioString
        {
            get { return positionLeverageRatioString; }
            set
            {
                if (positionLeverageRatioString == value) return;
                positionLeverageRatioString = value;
                RaisePropertyChanged();
            }
        }

        string longOpenPriceString = "-";
        /// <summary>多头开仓均价</summary>
        public string LongOpenPriceString
        {
            get { return longOpenPriceString; }
            set
            {
                if (longOpenPriceString == value) return;
                longOpenPriceString = value;
                RaisePropertyChanged();
            }
        }

        string shortOpenPriceString = "-";
        /// <summary>空头开仓均价</summary>
        public string ShortOpenPriceString
        {
            get { return shortOpenPriceString; }
            set
            {
                if (shortOpenPriceString == value) return;
                shortOpenPriceString = value;
                RaisePropertyChanged();
            }
        }

        string security = "-";
        /// <summary>合约代码</summary>
        public string Security
        {
            get { return security; }
            set
            {
                if (security == value) return;
                security = value;
                RaisePropertyChanged();
            }
        }

        string month = "-";
        /// <summary>合约年月</summary>
        public string Month
        {
            get { return month; }
            set
            {
                if (month == value) return;
                month = value;
                RaisePropertyChanged();
            }
        }

        string callPut = "-";
        /// <summary>看涨看跌</summary>
        public string CallPut
        {
            get { return callPut; }
            set
            {
                if (callPut == value) return;
                callPut = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Update fills this text and the Quantity number from the same source value. The text
        /// comes from int.ToString(), so 1200 shows as "1200", with no grouping separators.
        /// </summary>
        string quantityString = "-";
        /// <summary>持仓数量(显示)</summary>
        public string QuantityString
        {
            get { return quantityString; }
            set
            {
                if (quantityString == value) return;
                quantityString = value;
                RaisePropertyChanged();
            }
        }

        int quantity;
        /// <summary>持仓数量</summary>
        public int Quantity
        {
            get { return quantity; }
            set
            {
                if (quantity == value) return;
                quantity = value;
                RaisePropertyChanged();
            }
        }

        string sumLongQtyString = "-";
        /// <summary>总多持仓量(显示)</summary>
        public string SumLongQtyString
        {
            get { return sumLongQtyString; }
            set
            {
                if (sumLongQtyString == value) return;
                sumLongQtyString = value;
                RaisePropertyChanged();
            }
        }

        int sumLongQty;
        /// <summary>总多持仓量</summary>
        public int SumLongQty
        {
            get { return sumLongQty; }
            set
            {
                if (sumLongQty == value) return;
                sumLongQty = value;
                RaisePropertyChanged();
            }
        }

        string sumShortQtyString = "-";
        /// <summary>总空持仓量(显示)</summary>
        public string SumShortQtyString
        {
            get { return sumShortQtyString; }
            set
            {
                if (sumShortQtyString == value) return;
                sumShortQtyString = value;
                RaisePropertyChanged();
            }
        }

        int sumShortQty;
        /// <summary>总空持仓量</summary>
        public int SumShortQty
        {
            get { return sumShortQty; }
            set
            {
                if (sumShortQty == value) return;
                sumShortQty = value;
                RaisePropertyChanged();
            }
        }

        string todayQtyString = "-";
        /// <summary>今日持仓(显示)</summary>
        public string TodayQtyString
        {
            get { return todayQtyString; }
            set
            {
                if (todayQtyString == value) return;
                todayQtyString = value;
                RaisePropertyChanged();
            }
        }

        int todayQty;
        /// <summary>今日持仓</summary>
        public int TodayQty
        {
            get { return todayQty; }
            set
            {
                if (todayQty == value) return;
                todayQty = value;
                RaisePropertyChanged();
            }
        }

        string todayLongQtyString = "-";
        /// <summary>今日多头持仓(显示)</summary>
        public string TodayLongQtyString
        {
            get { return todayLongQtyString; }
            set
            {
                if (todayLongQtyString == value) return;
                todayLongQtyString = value;
                RaisePropertyChanged();
            }
        }

        int todayLongQty;
        /// <summary>今日多头持仓</summary>
        public int TodayLongQty
        {
            get { return todayLongQty; }
            set
            {
                if (todayLongQty == value) return;
                todayLongQty = value;
                RaisePropertyChanged();
            }
        }

        string todayShortQtyString = "-";
        /// <summary>今日空头持仓(显示)</summary>
        public string TodayShortQtyString
        {
            get { return todayShortQtyString; }
            set
            {
                if (todayShortQtyString == value) return;
                todayShortQtyString = value;
                RaisePropertyChanged();
            }
        }

        int todayShortQty;
        /// <summary>今日空头持仓</summary>
        public int TodayShortQty
        {
            get { return todayShortQty; }
            set
            {
                if (todayShortQty == value) return;
                todayShortQty = value;
                RaisePropertyChanged();
            }
        }

        string yesterdayQtyString = "-";
        /// <summary>昨日持仓(显示)</summary>
        public string YesterdayQtyString
        {
            get { return yesterdayQtyString; }
            set
            {
                if (yesterdayQtyString == value) return;
                yesterdayQtyString = value;
                RaisePropertyChanged();
            }
        }

        int yesterdayQty;
        /// <summary>昨日持仓</summary>
        public int YesterdayQty
        {
            get { return yesterdayQty; }
            set
            {
                if (yesterdayQty == value) return;
                yesterdayQty = value;
                RaisePropertyChanged();
            }
        }

        string yesterdayLongQtyString = "-";
        /// <summary>昨日多头持仓(显示)</summary>
        public string YesterdayLongQtyString
        {
            get { return yesterdayLongQtyString; }
            set
            {
                if (yesterdayLongQtyString == value) return;
                yesterdayLongQtyString = value;
                RaisePropertyChanged();
            }
        }

        int yesterdayLongQty;
        /// <summary>昨日多头持仓</summary>
        public int YesterdayLongQty
        {
            get { return yesterdayLongQty; }
            set
            {
                if (yesterdayLongQty == value) return;
                yesterdayLongQty = value;
                RaisePropertyChanged();
            }
        }

        string yesterdayShortQtyString = "-";
        /// <summary>昨日空头持仓(显示)</summary>
        public string YesterdayShortQtyString
        {
            get { return yesterdayShortQtyString; }
            set
            {
                if (yesterdayShortQtyString == value) return;
                yesterdayShortQtyString = value;
                RaisePropertyChanged();
            }
        }

        int yesterdayShortQty;
        /// <summary>昨日空头持仓</summary>
        public int YesterdayShortQty
        {
            get { return yesterdayShortQty; }
            set
            {
                if (yesterdayShortQty == value) return;
                yesterdayShortQty = value;
                RaisePropertyChanged();
            }
        }

        string coveredString = "-";
        /// <summary>锁仓量(显示)</summary>
        public string CoveredString
        {
            get { return coveredString; }
            set
            {
                if (coveredString == value) return;
                coveredString = value;
                RaisePropertyChanged();
            }
        }

        int covered;
        /// <summary>锁仓量</summary>
        public int Covered
        {
            get { return covered; }
            set
            {
                if (covered == value) return;
                covered = value;
                RaisePropertyChanged();
            }
        }

        string workingLongString = "-";
        /// <summary>多头冻结数量(显示)</summary>
        public string WorkingLongString
        {
            get { return workingLongString; }
            set
            {
                if (workingLongString == value) return;
                workingLongString = value;
                RaisePropertyChanged();
            }
        }

        int workingLong;
        /// <summary>多头冻结数量</summary>
        public int WorkingLong
        {
            get { return workingLong; }
            set
            {
                if (workingLong == value) return;
                workingLong = value;
                RaisePropertyChanged();
            }
        }

        string workingShortString = "-";
        /// <summary>空头冻结数量(显示)</summary>
        public string WorkingShortString
        {
            get { return workingShortString; }
            set
            {
                if (workingShortString == value) return;
                workingShortString = value;
                RaisePropertyChanged();
            }
        }

        int workingShort;
        /// <summary>空头冻结数量</summary>
        public int WorkingShort
        {
            get { return workingShort; }
            set
            {
                if (workingShort == value) return;
                workingShort = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Filled from QuoteData.BidVolume.ToString() on every quote whose symbol matches, not by
        /// Update. The same holds for AskVolumeString.
        /// </summary>
        string bidVolumeString = "-";
        /// <summary>买量(显示)</summary>
        public string BidVolumeString
        {
            get { return bidVolumeString; }
            set
            {
                if (bidVolumeString == value) return;
                bidVolumeString = value;
                RaisePropertyChanged();
            }
        }

        int bidVolume;
        /// <summary>买量</summary>
        public int BidVolume
        {
            get { return bidVolume; }
            set
            {
                if (bidVolume == value) return;
                bidVolume = value;
                RaisePropertyChanged();
            }
        }

        string askVolumeString = "-";
        /// <summary>卖量(显示)</summary>
        public string AskVolumeString
        {
            get { return askVolumeString; }
            set
            {
                if (askVolumeString == value) return;
                askVolumeString = value;
                RaisePropertyChanged();
            }
        }

        int askVolume;
        /// <summary>卖量</summary>
        public int AskVolume
        {
            get { return askVolume; }
            set
            {
                if (askVolume == value) return;
                askVolume = value;
                RaisePropertyChanged();
            }
        }

        string longAvailableString = "-";
        /// <summary>多头可用(显示)</summary>
        public string LongAvailableString
        {
            get { return longAvailableString; }
            set
            {
                if (longAvailableString == value) return;
                longAvailableString = value;
                RaisePropertyChanged();
            }
        }

        int longAvailable;
        /// <summary>多头可用</summary>
        public int LongAvailable
        {
            get { return longAvailable; }
            set
            {
                if (longAvailable == value) return;
                longAvailable = value;
                RaisePropertyChanged();
            }
        }

        string shortAvailableString = "-";
        /// <summary>空头可用(显示)</summary>
        public string ShortAvailableString
        {
            get { return shortAvailableString; }
            set
            {
                if (shortAvailableString == value) return;
                shortAvailableString = value;
                RaisePropertyChanged();
            }
        }

        int shortAvailable;
        /// <summary>空头可用</summary>
        public int ShortAvailable
        {
            get { return shortAvailable; }
            set
            {
                if (shortAvailable == value) return;
                shortAvailable = value;
                RaisePropertyChanged();
            }
        }

        string openVolumeString = "-";
        /// <summary>开单输入(显示)</summary>
        public string OpenVolumeString
        {
            get { return openVolumeString; }
            set
            {
                if (openVolumeString == value) return;
                openVolumeString = value;
                RaisePropertyChanged();
            }
        }

        int openVolume;
        /// <summary>开单输入</summary>
        public int OpenVolume
        {
            get { return openVolume; }
            set
            {
                if (openVolume == value) return;
                openVolume = value;
                RaisePropertyChanged();
            }
        }

        string closeVolumeString = "-";
        /// <summary>平仓单输入(显示)</summary>
        public string CloseVolumeString
        {
            get { return closeVolumeString; }
            set
            {
                if (closeVolumeString == value) return;
                closeVolumeString = value;
                RaisePropertyChanged();
            }
        }

        int closeVolume;
        /// <summary>平仓单输入</summary>
        public int CloseVolume
        {
            get { return closeVolume; }
            set
            {
                if (closeVolume == value) return;
                closeVolume = value;
                RaisePropertyChanged();
            }
        }

        string todayBuyQtyString = "-";
        /// <summary>今买数量(显示)</summary>
        public string TodayBuyQtyString
        {
            get { return todayBuyQtyString; }
            set
            {
                if (todayBuyQtyString == value) return;
                todayBuyQtyString = value;
                RaisePropertyChanged();
            }
        }

        int todayBuyQty;
        /// <summary>今买数量</summary>
        public int TodayBuyQty
        {
            get { return todayBuyQty; }
            set
            {
                if (todayBuyQty == value) return;
                todayBuyQty = value;
                RaisePropertyChanged();
            }
        }

        string todaySellQtyString = "-";
        /// <summary>今卖数量(显示)</summary>
        public string TodaySellQtyString
        {
            get { return todaySellQtyString; }
            set
            {
                if (todaySellQtyString == value) return;
                todaySellQtyString = value;
                RaisePropertyChanged();
            }
        }

        int todaySellQty;
        /// <summary>今卖数量</summary>
        public int TodaySellQty
        {
            get { return todaySellQty; }
            set
            {
                if (todaySellQty == value) return;
                todaySellQty = value;
                RaisePropertyChanged();
            }
        }

        string todayTotalQtyString = "-";
        /// <summary>今总数量(显示)</summary>
        public string TodayTotalQtyString
        {
            get { return todayTotalQtyString; }
            set
            {
                if (todayTotalQtyString == value) return;
                todayTotalQtyString = value;
                RaisePropertyChanged();
            }
        }

        int todayTotalQty;
        /// <summary>今总数量</summary>
        public int TodayTotalQty
        {
            get { return todayTotalQty; }
            set
            {
                if (todayTotalQty == value) return;
                todayTotalQty = value;
                RaisePropertyChanged();
            }
        }

        string todayNetQtyString = "-";
        /// <summary>今净头寸(显示)</summary>
        public string TodayNetQtyString
        {
            get { return todayNetQtyString; }
            set
            {
                if (todayNetQtyString == value) return;
                todayNetQtyString = value;
                RaisePropertyChanged();
            }
        }

        int todayNetQty;
        /// <summary>今净头寸</summary>
        public int TodayNetQty
        {
            get { return todayNetQty; }
            set
            {
                if (todayNetQty == value) return;
                todayNetQty = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Decimal, while the quote comparisons in GetTradingPriceStyle work on QuoteData's long
        /// TradingPrice.
        /// </summary>
        decimal tradingPrice;
        /// <summary>成交价，实际上是最后一笔成交的价格</summary>
        public decimal TradingPrice
        {
            get { return tradingPrice; }
            set
            {
                if (tradingPrice == value) return;
                tradingPrice = value;
                RaisePropertyChanged();
            }
        }

        string openAmountString = "-";
        /// <summary>开仓总价(显示)</summary>
        public string OpenAmountString
        {
            get { return openAmountString; }
            set
            {
                if (openAmountString == value) return;
                openAmountString = value;
                RaisePropertyChanged();
            }
        }

        decimal openAmount;
        /// <summary>开仓总价</summary>
        public decimal OpenAmount
        {
            get { return openAmount; }
            set
            {
                if (openAmount == value) return;
                openAmount = value;
                RaisePropertyChanged();
            }
        }

        string closeAmountString = "-";
        /// <summary>平仓总价(显示)</summary>
        public string CloseAmountString
        {
            get { return closeAmountString; }
            set
            {
                if (closeAmountString == value) return;
                closeAmountString = value;
                RaisePropertyChanged();
            }
        }

        decimal closeAmount;
        /// <summary>平仓总价</summary>
        public decimal CloseAmount
        {
            get { return closeAmount; }
            set
            {
                if (closeAmount == value) return;
                closeAmount = value;
                RaisePropertyChanged();
            }
        }

        string todayBuyAvgPriceString = "-";
        /// <summary>当日买开仓均价(显示)</summary>
        public string TodayBuyAvgPriceString
        {
            get { return todayBuyAvgPriceString; }
            set
            {
                if (todayBuyAvgPriceString == value) return;
                todayBuyAvgPriceString = value;
                RaisePropertyChanged();
            }
        }

        decimal todayBuyAvgPrice;
        /// <summary>当日买开仓均价</summary>
        public decimal TodayBuyAvgPrice
        {
            get { return todayBuyAvgPrice; }
            set
            {
                if (todayBuyAvgPrice == value) return;
                todayBuyAvgPrice = value;
                RaisePropertyChanged();
            }
        }

        string todaySellAvgPriceString = "-";
        /// <summary>当日卖开仓均价(显示)</summary>
        public string TodaySellAvgPriceString
        {
            get { return todaySellAvgPriceString; }
            set
            {
                if (todaySellAvgPriceString == value) return;
                todaySellAvgPriceString = value;
                RaisePropertyChanged();
            }
        }

        decimal todaySellAvgPrice;
        /// <summary>当日卖开仓均价</summary>
        public decimal TodaySellAvgPrice
        {
            get { return todaySellAvgPrice; }
            set
            {
                if (todaySellAvgPrice == value) return;
                todaySellAvgPrice = value;
                RaisePropertyChanged();
            }
        }

        decimal closeProfitByDate;
        /// <summary>盯市平仓盈亏</summary>
        public decimal CloseProfitByDate
        {
            get { return closeProfitByDate; }
            set
            {
                if (closeProfitByDate == value) return;
                closeProfitByDate = value;
                RaisePropertyChanged();
            }
        }

        decimal closeProfitByTrade;
        /// <summary>逐笔平仓盈亏</summary> 
        public decimal CloseProfitByTrade
        {
            get { return closeProfitByTrade; }
            set
            {
                if (closeProfitByTrade == value) return;
                closeProfitByTrade = value;
                RaisePropertyChanged();
            }
        }

        decimal floatProfitByDate;
        /// <summary>盯市浮动盈亏</summary>
        public decimal FloatProfitByDate
        {
            get { return floatProfitByDate; }
            set
            {
                if (floatProfitByDate == value) return;
                floatProfitByDate = value;
                RaisePropertyChanged();
            }
        }

        decimal shortAvgPrice;
        /// <summary>空头持仓均价</summary>
        public decimal ShortAvgPrice
        {
            get { return shortAvgPrice; }
            set
            {
                if (shortAvgPrice == value) return;
                shortAvgPrice = value;
                RaisePropertyChanged();
            }
        }

        decimal floatProfitByTrade;
        /// <summary>逐笔浮动盈亏</summary>
        public decimal FloatProfitByTrade
        {
            get { return floatProfitByTrade; }
            set
            {
                if (floatProfitByTrade == value) return;
                floatProfitByTrade = value;
                RaisePropertyChanged();
            }
        }

        decimal todayProfit;
        /// <summary>当日盈亏</summary>
        public decimal TodayProfit
        {
            get { return todayProfit; }
            set
            {
                if (todayProfit == value) return;
                todayProfit = value;
                RaisePropertyChanged();
            }
        }

        decimal averagePrice;
        /// <summary>持仓均价，持仓数量还对应的持仓总价，不含手续费</summary>
        public decimal AveragePrice
        {
            get { return averagePrice; }
            set
            {
                if (averagePrice == value) return;
                averagePrice = value;
                RaisePropertyChanged();
            }
        }

        decimal openPrice;
        /// <summary>开仓均价，持仓数量还对应的开仓总价，不含手续费</summary>
        public decimal OpenPrice
        {
            get { return openPrice; }
            set
            {
                if (openPrice == value) return;
                openPrice = value;
                RaisePropertyChanged();
            }
        }

        decimal longAvgPrice;
        /// <summary>多头持仓均价</summary>
        public decimal LongAvgPrice
        {
            get { return longAvgPrice; }
            set
            {
                if (longAvgPrice == value) return;
                longAvgPrice = value;
                RaisePropertyChanged();
            }
        }

        decimal longOpenPrice;
        /// <summary>多头开仓均价</summary>
        public decimal LongOpenPrice
        {
            get { return longOpenPrice; }
            set
            {
                if (longOpenPrice == value) return;
                longOpenPrice = value;
                RaisePropertyChanged();
            }
        }

        decimal shortOpenPrice;
        /// <summary>空头开仓均价</summary>
        public decimal ShortOpenPrice
        {
            get { return shortOpenPrice; }
            set
            {
                if (shortOpenPrice == value) return;
                shortOpenPrice = value;
                RaisePropertyChanged();
            }
        }

        DateTime transactionTimeUTC;
        /// <summary>最后成交时间UTC</summary>
        public DateTime TransactionTimeUTC
        {
            get { return transactionTimeUTC; }
            set
            {
                if (transactionTimeUTC == value) return;
                transactionTimeUTC = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A long copied from QuoteData.Change alongside ChangePercentString, which comes from
        /// QuoteData.ChangeString. The two are not derived from each other here.
        /// </summary>
        long changePercent;
        /// <summary>成交涨跌百分比</summary>
        public long ChangePercent
        {
            get { return changePercent; }
            set
            {
                if (changePercent == value) return;
                changePercent = value;
                RaisePropertyChanged();
            }
        }

        decimal usedMargin;
        /// <summary>当前占用保证金</summary>
        public decimal UsedMargin
        {
            get { return usedMargin; }
            set
            {
                if (usedMargin == value) return;
                usedMargin = value;
                RaisePropertyChanged();
            }
        }

        decimal frozenMargin;
        /// <summary>当前冻结保证金</summary>
        public decimal FrozenMargin
        {
            get { return frozenMargin; }
            set
            {
                if (frozenMargin == value) return;
                frozenMargin = value;
                RaisePropertyChanged();
            }
        }

        decimal commission;
        /// <summary>交易费用</summary>
        public decimal Commission
        {
            get { return commission; }
            set
            {
                if (commission == value) return;
                commission = value;
                RaisePropertyChanged();
            }
        }

        long strike;
        /// <summary>执行价格</summary>
        public long Strike
        {
            get { return strike; }
            set
            {
                if (strike == value) return;
                strike = value;
                RaisePropertyChanged();
            }
        }

        #region 属性

        /// <summary>
        /// Raised by OnPositionRemove from inside a Task.Run, so handlers run on a thread-pool
        /// thread and receive this row as the argument.
        /// </summary>
        public event Action<PositionViewData> Removed;
        /// <summary>
        /// Both services are dereferenced without a null check in the constructor when the key is
        /// non-empty, so such a row needs both to be non-null. Dispose checks them for null before
        /// detaching.
        /// </summary>
        protected readonly IQuoteService quoteService;
        protected readonly IOrderService orderService;

        #endregion
        /// <summary>
        /// Wires the row up in a fixed order: capture the current synchronization context, keep the
        /// services, attach to the summary-row object if one is given, and only then, for a
        /// non-empty key, subscribe to quote and position events.
        /// </summary>
        public PositionViewData(IQuoteService quoteService, IOrderService orderService, string key, global::PositionModule.Interface.IIsShowSummaryRow isShowSummaryRow)
        {
            synchronizationContext = System.Threading.SynchronizationContext.Current;
            this.quoteService = quoteService;
            this.orderService = orderService;

            // A null object is simply not stored, which makes IsShowSummaryRow read false and
            // ignore writes for this row.
            if (isShowSummaryRow != null)
            {
                this.isShowSummaryRow = isShowSummaryRow;
                this.isShowSummaryRow.PropertyChanged += IsShowSummaryRow_PropertyChanged;
            }

            // A null or empty key leaves Key null and attaches no service handlers. Such a row
            // changes only through direct calls to Update, UpdateWorkingQty or its setters.
            if (!string.IsNullOrEmpty(key))
            {
                this.Key = key;

                // From here on, every quote and position event reaches this row and is filtered
                // inside the row, by symbol or by key, so cost grows with the number of live rows.
                this.quoteService.OnQuoteData += OnQuoteData;
                this.orderService.OnPosition += OnPosition;
            }
        }

        /// <summary>
        /// Passes a working-quantity notification, with its arguments unchanged, to
        /// UpdateWorkingQty. The account and symbol filtering happens there.
        /// </summary>
        private void OrderService_OnWorgingOrderQty(string acct, string exchange, string symbol, int BSType, int workingQty)
        {
            UpdateWorkingQty(acct, exchange, symbol, BSType, workingQty);
        }

        /// <summary>
        /// Re-raises only when the shared object reports IsShowSummaryRow. Its other property
        /// changes do not cause a notification on this row.
        /// </summary>
        private void IsShowSummaryRow_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsShowSummaryRow))
                RaisePropertyChanged(nameof(IsShowSummaryRow));
        }

        /// <summary>
        /// Queues the quote onto the row's update chain and returns at once. The properties change
        /// later, on a thread-pool thread, after every earlier queued quote or position update for
        /// this row has finished.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quoteData)
        {
            // The lock makes reading and replacing _updateChain one step, so two event threads
            // cannot both continue from the same task and run in parallel. ContinueWith starts the
            // next step when the previous one completes in any way, including with an exception,
            // so one failing update does not stop later ones. TaskScheduler.Default sends the work
            // to the thread pool.
            lock (_updateLock) _updateChain = _updateChain.ContinueWith(_ =>
            {
                // The check runs inside the queued task, so it compares against Symbol as left by
                // any position update queued before this quote.
                if (symbol != this.Symbol)
                    return;

                // The price and mid strings are assigned before the style methods run.
                // GetTradingPriceStyle checks the kept highlight against TradingPriceString, and
                // GetMidPriceStyle takes MidPriceString as its current text.
                TradingPriceString = quoteData.TradingPriceString;
                ChangePercentString = quoteData.ChangeString;
                ChangePercent = quoteData.Change;
                BidString = quoteData.BidString;
                AskString = quoteData.AskString;
                BidVolumeString = quoteData.BidVolume.ToString();
                AskVolumeString = quoteData.AskVolume.ToString();
                MidPriceString = quoteData.MidPriceString;

                // Each style method keeps its own last raw price and last text, so the trading and
                // mid highlights are tracked independently from the same quote.
                GetTradingPriceStyle(quoteData);
                GetMidPriceStyle(quoteData);
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Queued onto the same chain as quotes. A position and a quote arriving close together are
        /// therefore applied in arrival order, and neither overlaps the other on this row.
        /// </summary>
        private void OnPosition(Position position, string txid, bool isLast)
        {
            lock (_updateLock) _updateChain = _updateChain.ContinueWith(_ =>
            {
                // Key was set in the constructor whenever this handler is attached, so only
                // positions carrying exactly this row's key are applied.
                if (position.Key != this.Key)
                    return;

                Update(position);
            }, TaskScheduler.Default);
        }

        /// <summary>数据更新</summary>
        public virtual void Update(Position position)
        {
            // Update is public and virtual, so it can also be called directly, off the chain; it
            // then runs on the caller's thread without ordering against queued work. Each
            // assignment notifies only when its value differs. Text properties come first and raw
            // numbers later, so a listener on a text property can see it change before its numeric
            // counterpart.
            BSType = position.BSType;
            BrokerID = position.BrokerID;
            AccountID = position.AccountID;
            SymbolType = position.SymbolType;

            // Once assigned, this symbol decides which quotes OnQuoteData accepts. A position
            // whose symbol changes therefore redirects the row's quote feed from the next quote
            // on.
            Symbol = position.Symbol;
            ShowAccount = position.ShowAccount;
            ProductShowName = position.ProductShowName;
            Exchange = position.Exchange;
            AveragePriceString = position.AveragePriceString;
            OpenPriceString = position.OpenPriceString;
            LongAvgPriceString = position.LongAvgPriceString;
            ShortAvgPriceString = position.ShortAvgPriceString;
            FloatProfitByDateString = position.FloatProfitByDateString;
            FloatProfitByDatePercentString = position.FloatProfitByDatePercentString;
            FloatProfitByTradeString = position.FloatProfitByTradeString;
            FloatProfitByTradePercentString = position.FloatProfitByTradePercentString;
            MarketPriceString = position.MarketPriceString;
            UsedMarginString = position.UsedMarginString;
            FrozenMarginString = position.FrozenMarginString;
            CommissionString = position.CommissionString;
            CloseProfitByDateString = position.CloseProfitByDateString;
            CloseProfitByTradeString = position.CloseProfitByTradeString;
            TodayProfitString = position.TodayProfitString;
            LongOpenPriceString = position.LongOpenPriceString;
            ShortOpenPriceString = position.ShortOpenPriceString;
            Currency = position.Currency;
            HedgeFlag = position.HedgeFlag;
            // The last-trade time text comes from position.Time, while the UTC DateTime is copied
            // separately further down. The two are not cross-checked here.
            TransactionTimeString = position.Time;
            Security = position.Security;
            Month = position.Month;
            CallPut = position.CallPut;
            QuantityString = position.Quantity.ToString();
            SumLongQtyString = position.SumLongQty.ToString();
            SumShortQtyString = position.SumShortQty.ToString();
            TodayQtyString = position.TodayQty.ToString();
            TodayLongQtyString = position.TodayLongQty.ToString();
            TodayShortQtyString = position.TodayShortQty.ToString();
            // YQty, YdLongQty and YdShortQty feed the Yesterday* properties, the text first and
            // the numbers again further down.
            YesterdayQtyString = position.YQty.ToString();
            YesterdayLongQtyString = position.YdLongQty.ToString();
            YesterdayShortQtyString = position.YdShortQty.ToString();
            CoveredString = position.Covered.ToString();

            LongAvailableString = position.LongAvailable.ToString();
            ShortAvailableString = position.ShortAvailable.ToString();
            OpenVolumeString = position.OpenVolume.ToString();
            CloseVolumeString = position.CloseVolume.ToString();

            OpenAmountString = position.OpenAmountString;
            CloseAmountString = position.CloseAmountString;

            TodayBuyQtyString = position.TodayBuyQty.ToString();
            TodaySellQtyString = position.TodaySellQty.ToString();
            TodayTotalQtyString = position.TodayTotalQty.ToString();
            TodayNetQtyString = position.TodayNetQty.ToString();

            // The raw counts repeat the values whose text was just set, so a sort or calculation
            // on the numeric property sees the same figures as the display.
            Quantity = position.Quantity;
            SumLongQty = position.SumLongQty;
            SumShortQty = position.SumShortQty;
            TodayQty = position.TodayQty;
            TodayLongQty = position.TodayLongQty;
            TodayShortQty = position.TodayShortQty;
            YesterdayQty = position.YQty;
            YesterdayLongQty = position.YdLongQty;
            YesterdayShortQty = position.YdShortQty;
            Covered = position.Covered;
            LongAvailable = position.LongAvailable;
            ShortAvailable = position.ShortAvailable;
            OpenVolume = position.OpenVolume;
            CloseVolume = position.CloseVolume;

            OpenAmount = position.OpenAmount;
            CloseAmount = position.CloseAmount;

            TodayBuyQty = position.TodayBuyQty;
            TodaySellQty = position.TodaySellQty;
            TodayTotalQty = position.TodayTotalQty;
            TodayNetQty = position.TodayNetQty;

            CloseProfitByDate = position.CloseProfitByDate;
            CloseProfitByTrade = position.CloseProfitByTrade;
            AveragePrice = position.AveragePrice;
            OpenPrice = position.OpenPrice;
            LongAvgPrice = position.LongAvgPrice;
            ShortAvgPrice = position.ShortAvgPrice;
            FloatProfitByTrade = position.FloatProfitByTrade;
            TodayProfit = position.TodayProfit;
            LongOpenPrice = position.LongOpenPrice;
            ShortOpenPrice = position.ShortOpenPrice;
            UsedMargin = position.UsedMargin;
            FrozenMargin = position.FrozenMargin;
            Commission = position.Commission;
            Strike = position.Strike;
            TransactionTimeUTC = position.TransactionTimeUTC;
            FloatProfitByDate = position.FloatProfitByDate;
            // Working quantities arrive here with each position and also through UpdateWorkingQty.
            // Whichever of the two runs last decides what the row shows.
            WorkingLongString = position.WorkingLong.ToString();
            WorkingShortString = position.WorkingShort.ToString();
            WorkingLong = position.WorkingLong;
            WorkingShort = position.WorkingShort;
        }

        /// <summary>冻结数量更新</summary>
        public virtual void UpdateWorkingQty(string acct, string exchange, string symbol, int BSType, int workingQty)
        {
            // Runs on its own Task.Run rather than on _updateChain, so it is not ordered against
            // queued quote and position updates for this row.
            Task.Run(() =>
            {
                // Both the symbol and the account must match. With BrokerID "B" and AccountID "7",
                // only acct "B-7" passes. Before the first Update, the "-" placeholders make the
                // expected account "---" and the symbol "-".
                if (symbol != this.Symbol || acct != this.BrokerID + "-" + this.AccountID) return;

                // The int BSType parameter shadows the property of the same name and is compared
                // with the enum values cast to int. Buy updates the long working count, Sell
                // updates the short one, and any other value changes nothing.
                if ((BSType) == (int)Puzzle.Predefine.Domains.Services.Order.BSType.Buy)
                {
                    WorkingLongString = workingQty.ToString();
                    WorkingLong = workingQty;
                }
                else if ((BSType) == (int)Puzzle.Predefine.Domains.Services.Order.BSType.Sell)
                {
                    WorkingShortString = workingQty.ToString();
                    WorkingShort = workingQty;
                }
            });
        }

        /// <summary>
        /// A null symbol list means the notice covers every symbol, so the row removes itself.
        /// Otherwise the row removes itself only when its current Symbol is in the list. The
        /// exchange, brokerId and accountId arguments are not compared.
        /// </summary>
        private void OnPositionRemove(string exchange, string brokerId, string accountId, List<string> symbols)
        {
            Task.Run(() =>
            {
                if (symbols == null || symbols.Contains(this.Symbol))
                {
                    // Only raises the event; the row does not dispose itself or detach its service
                    // handlers here, and that is left to whoever handles Removed.
                    if (Removed != null)
                        Removed(this);
                }
            });
        }

        /// <summary>
        /// Detaches the handlers the constructor may have attached. It is virtual so subclasses
        /// with their own subscriptions can extend it. The Removed event's own subscribers are left
        /// in place.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.orderService != null)
                this.orderService.OnPosition -= OnPosition;
            if (this.quoteService != null)
                this.quoteService.OnQuoteData -= OnQuoteData;
            // Mirrors the constructor: the summary-row handler was attached only when the object
            // was non-null.
            if (isShowSummaryRow != null)
            {
                isShowSummaryRow.PropertyChanged -= IsShowSummaryRow_PropertyChanged;
            }
        }

        #region 处理显示数据
        /// <summary>
        /// Finds which trailing part of the trading price text changed since the last valid price,
        /// and the direction of the move. Example: old raw price above zero with text "3521.50",
        /// new text "3521.75" and a higher raw price. The strings have the same length and first
        /// differ at index 5, so TradingPriceChange becomes "75" and ColorTrade2 becomes 1.
        /// </summary>
        private void GetTradingPriceStyle(QuoteData quote)
        {
            // With no price text, the highlight and colour are reset and the method returns
            // without touching _tradePrice_old. The next real price is then compared with the last
            // valid price seen before the gap.
            if (quote.TradingPriceString == "-" || quote.TradingPriceString == "")
            {
                TradingPriceChange = "";
                ColorTrade2 = 0;
                return;
            }

            string nowTmp = quote.TradingPriceString;
            string change = "";
            // The raw long price decides direction. A value of zero or less counts as no usable
            // price, so neither the direction nor the stored old values are updated.
            long tempPrice = quote.TradingPrice;
            int tempColer = -1;

            //判断是否存在上冲下跌状态
            if (tempPrice > 0)
            {
                // On the first usable price, _tradePrice_old is still 0. Nothing is coloured or
                // highlighted; the price and its text are only recorded for the next comparison.
                if (_tradePrice_old > 0)
                {
                    //记录涨跌
                    long chage = tempPrice - _tradePrice_old;
                    // tempColer stays -1 when the raw price is unchanged, which later leaves
                    // ColorTrade2 as it was.
                    if (chage > 0)
                    {
                        tempColer = 1;
                    }
                    else if (chage < 0)
                    {
                        tempColer = 2;
                    }

                    if (chage != 0)
                    {
                        // Never null here: _tradePrice_old becomes positive only at the same point
                        // where this string is stored. A stored "-" is treated as empty, which
                        // makes the lengths differ and highlights the whole new text.
                        string oldTmp = _OldTradingPriceString;
                        if (oldTmp == "-")
                            oldTmp = "";
                        int nowLength = nowTmp.Length, oldLength = oldTmp.Length;
                        int start = -1;
                        // With equal lengths, the first differing character starts the highlight.
                        // Example: "3521.50" against "3521.75" differs first at index 5, so the
                        // tail "75" is kept.
                        if (nowLength == oldLength)
                        {
                            var nowArr = nowTmp.ToArray();
                            var oldArr = oldTmp.ToArray();
                            for (int i = 0; i < nowLength; i++)
                            {
                                if (nowArr[i] != oldArr[i])
                                {
                                    start = i; break;
                                }
                            }
                        }
                        else
                        {
                            // A length change highlights the whole text. For example, "99.5" to
                            // "100.0" gives a change of "100.0".
                            start = 0;
                        }

                        // start stays -1 when the two texts are identical even though the raw
                        // prices differ, for example when formatting hides the difference. No new
                        // highlight is produced then.
                        if (start >= 0)
                        {
                            change = nowTmp.Substring(start);
                        }
                    }
                }

                // The raw price and its text are stored together, keeping the pair consistent for
                // the next comparison.
                _tradePrice_old = quote.TradingPrice;
                _OldTradingPriceString = quote.TradingPriceString;

            }

            // Keeps a computed change only when it is a suffix of the current text.
            if (change != "" && !nowTmp.EndsWith(change))
                change = "";

            // An empty result does not clear the property, so an unchanged price leaves the
            // previous highlight in place.
            if (!string.IsNullOrEmpty(change))
            {
                TradingPriceChange = change;
            }

            // Clears a kept highlight that no longer matches the tail of the displayed price. For
            // example, "75" kept from an earlier move is cleared once TradingPriceString reads
            // "3522.00".
            if (!string.IsNullOrEmpty(TradingPriceChange) && !TradingPriceString.EndsWith(TradingPriceChange))
            {
                TradingPriceChange = "";
            }
            // The colour is written only when a direction was found, so it persists across
            // unchanged ticks and across quotes whose raw price is zero or less.
            if (tempColer >= 0)
                ColorTrade2 = tempColer;
        }

        /// <summary>
        /// Same procedure as GetTradingPriceStyle, applied to the mid price. It writes
        /// MidPriceChange and ColorTrade3 and keeps its own old values in _midPrice_old and
        /// _midPrice_oldString.
        /// </summary>
        private void GetMidPriceStyle(QuoteData quote)
        {
            // A missing mid price resets the mid highlight and colour. The stored old mid values
            // are kept for the next valid quote.
            if (quote.MidPriceString == "-" || quote.MidPriceString == "")
            {
                MidPriceChange = "";
                ColorTrade3 = 0;
                return;
            }

            // Takes the current text from the MidPriceString property rather than from the quote.
            // In the quote path, that property was assigned quote.MidPriceString just before this
            // call, so the two hold the same text.
            string nowTmp = this.MidPriceString;
            string change = "";
            long tempPrice = quote.MidPrice;
            int tempColer = -1;

            //判断是否存在上冲下跌状态
            if (tempPrice > 0)
            {
                // The first usable mid price only gets recorded; a highlight or colour needs a
                // positive previous value.
                if (_midPrice_old > 0)
                {
                    //记录涨跌
                    long chage = tempPrice - _midPrice_old;
                    if (chage > 0)
                    {
                        tempColer = 1;
                    }
                    else if (chage < 0)
                    {
                        tempColer = 2;
                    }

                    if (chage != 0)
                    {
                        // This stored text comes from the quote, while the text it is compared
                        // with comes from the property. Both hold the quote's mid text in the
                        // quote path, so the character comparison lines up.
                        string oldTmp = _midPrice_oldString;
                        if (oldTmp == "-")
                            oldTmp = "";
                        int nowLength = nowTmp.Length, oldLength = oldTmp.Length;
                        int start = -1;
                        // Example: mid text "10.25" after "10.20" first differs at index 4, so
                        // MidPriceChange becomes "5". A different length highlights the whole
                        // text.
                        if (nowLength == oldLength)
                        {
                            var nowArr = nowTmp.ToArray();
                            var oldArr = oldTmp.ToArray();
                            for (int i = 0; i < nowLength; i++)
                            {
                                if (nowArr[i] != oldArr[i])
                                {
                                    start = i; break;
                                }
                            }
                        }
                        else
                        {
                            start = 0;
                        }

                        if (start >= 0)
                        {
                            change = nowTmp.Substring(start);
                        }
                    }
                }

                // The raw mid and its text are recorded together, and only when the raw mid is
                // above zero.
                _midPrice_old = quote.MidPrice;
                _midPrice_oldString = quote.MidPriceString;

            }

            if (change != "" && !nowTmp.EndsWith(change))
                change = "";

            if (!string.IsNullOrEmpty(change))
            {
                MidPriceChange = change;
            }

            // Drops a kept mid highlight once it is no longer the tail of the displayed mid text.
            if (!string.IsNullOrEmpty(MidPriceChange) && !MidPriceString.EndsWith(MidPriceChange))
            {
                MidPriceChange = "";
            }
            // As with the trading price, an unchanged or unusable mid price leaves ColorTrade3 at
            // its last value.
            if (tempColer >= 0)
                ColorTrade3 = tempColer;
        }
        #endregion

        /// <summary>
        /// Last positive raw prices seen by the style methods. The value 0 means no usable price
        /// has been recorded yet, which suppresses direction and highlight on the next quote.
        /// </summary>
        long _midPrice_old = 0;
        long _tradePrice_old = 0;
        // Quote and position work for this row runs one task at a time, in arrival order.
        private readonly object _updateLock = new object();
        /// <summary>
        /// Seeded with a completed task, so the first queued update can start at once. Each later
        /// update is chained after the one before it, under _updateLock.
        /// </summary>
        private Task _updateChain = Task.FromResult(0);
        string _SortString;
        /// <summary>
        /// Unlike the other setters, this one only stores the value and raises no PropertyChanged,
        /// so a binding to SortString is not refreshed when it changes.
        /// </summary>
        public string SortString { get => _SortString; set { if (_SortString == value) return; _SortString = value; } }
        /// <summary>
        /// Paired with _midPrice_old and written at the same point, so it is non-null whenever
        /// _midPrice_old is positive.
        /// </summary>
        string _midPrice_oldString;
        /// <summary>
        /// Paired with _tradePrice_old, so it is non-null whenever that price is positive.
        /// </summary>
        string _OldTradingPriceString;
        string _Product;
    }
}
