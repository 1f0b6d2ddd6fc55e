/*
 * Holds one trading position row as a bindable object: identity and contract fields (broker,
 * account, exchange, symbol, contract details), quantities, prices, profit and loss, option
 * greeks, and a text copy of most numbers for display. Incoming snapshots are merged into an
 * existing row through update, which copies the identity fields on every call and then picks which
 * groups of figures to copy from the snapshot's iUpdateType, so partial feeds of different kinds
 * can layer onto the same object. clone builds a new Position with every data field copied but
 * shares the DetailData collection with its source, and update detects that shared collection
 * before refreshing it. Key helpers join broker, account, exchange and symbol values into
 * hyphen-separated strings. Only DetailData, TransactionTimeUTC and Time raise property-change
 * notifications; every other instance property is a plain auto-property.
 */
using System;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// Implements IPositionTemplate so update can accept any template, but only Position instances
    /// carry data through. BindableBase supplies SetProperty, which stores the value and raises
    /// PropertyChanged only when the new value differs from the stored one.
    /// </summary>
    public class Position : BindableBase, IPositionTemplate
    {
        /// <summary>
        /// Created up front so a fresh Position has an empty collection rather than null; update
        /// clears and refills this instance instead of replacing it.
        /// </summary>
        private ObservableCollection<Position> _detailData = new ObservableCollection<Position>();
        /// <summary>
        /// Raw integer of an RtnPosiType value. update compares the incoming snapshot's value
        /// against Sim, Base, Position and Review to choose which field groups to copy, then stores
        /// it here, so after a merge it reflects only the most recent snapshot's type and not a
        /// combination of them.
        /// </summary>
        public int iUpdateType { get; set; }
        /// <summary>
        /// 唯一标识key
        /// </summary>
        public string Key { get; set; }
        public BSType BSType { get; set; }
        /// <summary>
        /// Copied in step with BSType by update and clone; nothing in this class reads BSType1 or
        /// BSType2.
        /// </summary>
        public BSType BSType1 { get; set; }
        public BSType BSType2 { get; set; }
        /// <summary>
        /// Symbol, Exchange, BrokerID and AccountID are the parts joined by the six-part
        /// ToPositionKey; a null in any of them formats as an empty segment there.
        /// </summary>
        public string Symbol { get; set; }
        public SymbolType SymbolType { get; set; }
        /// <summary>
        /// Also feeds AccountName: both update and clone set AccountName from the source's
        /// ShowAccount, so the two end up equal after either call.
        /// </summary>
        public string ShowAccount { get; set; }
        public string ProductShowName { get; set; }
        public string LoginID { get; set; }
        public string BrokerID { get; set; }
        public string AccountID { get; set; }
        public string UserName { get; set; }
        public string BrokerName { get; set; }
        public string AccountName { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public string Security { get; set; }
        public string Security2 { get; set; }
        public string Month { get; set; }
        public string Month2 { get; set; }
        public string CallPut { get; set; }
        public string CallPut2 { get; set; }
        public string Exchange { get; set; }
        public string Currency { get; set; }
        public string HedgeFlag { get; set; }
        /// <summary>
        /// Each ...String property is display text kept beside a numeric property. No member here
        /// formats one from the other, so whoever sets a number must also set its text; update and
        /// clone copy the two as separate assignments.
        /// </summary>
        public string AveragePriceString { get; set; }
        public string OpenPriceString { get; set; }
        public string LongAvgPriceString { get; set; }
        public string ShortAvgPriceString { get; set; }
        public string FloatProfitByDateString { get; set; }
        public string FloatProfitByTradeString { get; set; }
        public string UsedMarginString { get; set; }
        public string FrozenMarginString { get; set; }
        public string CommissionString { get; set; }
        public string CloseProfitByTradeString { get; set; }
        public string CloseProfitByDateString { get; set; }
        public string TodayProfitString { get; set; }
        public string ShortOpenPriceString { get; set; }
        public string LongOpenPriceString { get; set; }
        public string MarketPriceString { get; set; }
        public string TdBuyAvgPriceString { get; set; }
        public string TdSellAvgPriceString { get; set; }
        public string FloatProfitByDatePercentString { get; set; }
        public string FloatProfitByTradePercentString { get; set; }
        /// <summary>
        /// The two percentage strings and this leverage string have no numeric counterpart in this
        /// class; they arrive as text and are copied as text, only by Position and Review snapshots
        /// and by clone.
        /// </summary>
        public string PositionLeverageRatioString { get; set; }

        /// <summary>
        /// Held as a long rather than a decimal. StrikeString and Strike2String are carried by
        /// neither update nor clone, unlike Strike and Strike2 themselves.
        /// </summary>
        public long Strike { get; set; }
        public long Strike2 { get; set; }
        public bool IsMultiLegs { get; set; }
        /// <summary>
        /// Most counts here are refreshed by Position and Review snapshots. OpenVolume and
        /// CloseVolume come only from Base and Review snapshots, and Sim snapshots refresh just
        /// Quantity, SumLongQty, SumShortQty, TodayBuyQty and TodaySellQty.
        /// </summary>
        public int Quantity { get; set; }
        public int SumLongQty { get; set; }
        public int SumShortQty { get; set; }
        public int TodayLongQty { get; set; }
        public int TodayShortQty { get; set; }
        public int YdLongQty { get; set; }
        public int YdShortQty { get; set; }
        public int Covered { get; set; }
        public int WorkingLong { get; set; }
        public int WorkingShort { get; set; }
        public int OpenVolume { get; set; }
        public int CloseVolume { get; set; }
        public int TodayBuyQty { get; set; }
        public int TodaySellQty { get; set; }
        public int TodayTotalQty { get; set; }
        public int TodayNetQty { get; set; }
        public int TodayQty { get; set; }
        public int YQty { get; set; }
        public int YdOrgLongQty { get; set; }
        public int YdOrgShortQty { get; set; }
        public int YdOrgQty { get; set; }
        public int TdOpenQty { get; set; }
        public int TdCloseQty { get; set; }
        /// <summary>
        /// OpenAmount, CloseAmount, Commission and the margins are refreshed by Base and Review
        /// snapshots, while the prices and profits in this block come from Position and Review
        /// snapshots.
        /// </summary>
        public decimal OpenAmount { get; set; }
        public decimal CloseAmount { get; set; }
        public decimal TodayBuyAvgPrice { get; set; }
        public decimal TodaySellAvgPrice { get; set; }
        public decimal CloseProfitByTrade { get; set; }
        public decimal CloseProfitByDate { get; set; }
        public decimal FloatProfitByDate { get; set; }
        public decimal FloatProfitByTrade { get; set; }
        public decimal AveragePrice { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal LongAvgPrice { get; set; }
        public decimal ShortAvgPrice { get; set; }
        public decimal TotalProfit { get; set; }
        public decimal Commission { get; set; }
        public decimal UsedMargin { get; set; }
        public decimal FrozenMargin { get; set; }
        public decimal ShortOpenPrice { get; set; }
        public decimal LongOpenPrice { get; set; }
        public decimal MarketPrice { get; set; }
        public decimal TdBuyAvgPrice { get; set; }
        public decimal TdSellAvgPrice { get; set; }

        /// <summary>
        /// Frozen and available counts come only from Position and Review snapshots, whereas
        /// PreMargin, the settlement prices and the frozen amounts after them come only from Base
        /// and Review snapshots.
        /// </summary>
        public int LongFrozen { get; set; }
        public int ShortFrozen { get; set; }
        public int LockExecFrozen { get; set; }
        public int LongAvailable { get; set; }
        public int ShortAvailable { get; set; }
        public decimal PreMargin { get; set; }
        public decimal SettlementPrice { get; set; }    
        public decimal PrevSettlementPrice { get; set; }
        public decimal LongFrozenAmount { get; set; }
        public decimal ShortFrozenAmount { get; set; }
        public decimal LongFloatProfitByDate { get; set; }
        public decimal ShortFloatProfitByDate { get; set; }
        public decimal LongFloatProfitByTrade { get; set; }
        public decimal ShortFloatProfitByTrade { get; set; }
        public decimal TodayProfit { get; set; }

        public decimal OpenCost { get; set; }
        public decimal PositionCost { get; set; }
        public decimal TodayNetAvgPrice { get; set; }
        public decimal TdBSPnL { get; set; }
        public decimal TdBuyPnL { get; set; }
        public decimal TdSellPnL { get; set; }
        public decimal YdOrgPnL { get; set; }
        public decimal YdOrgLongPnL { get; set; }
        public decimal YdOrgShortPnL { get; set; }
        /// <summary>
        /// SpreadType is copied by update and clone; SpreadTypeString is copied by neither.
        /// </summary>
        public string SpreadType { get; set; }
        public string SpreadTypeString { get; set; }

        /// <summary>
        /// Set by update only from Base and Review snapshots, together with Currency and HedgeFlag;
        /// clone copies all three.
        /// </summary>
        public string CurrencyToClient { get; set; }
        public string BuySell { get; set; }

        public string StrikeString { get; set; }
        public string Strike2String { get; set; }
        public string PreMarginString { get; set; }
        public string SettlementPriceString { get; set; }
        public string PrevSettlementPriceString { get; set; }

        public string LongFrozenAmountString { get; set; }
        public string ShortFrozenAmountString { get; set; }
        public string TodayBuyAvgPriceString { get; set; }
        public string TodaySellAvgPriceString { get; set; }
        public string TodayNetAvgPriceString { get; set; }
        public string OpenCostString { get; set; }
        public string PositionCostString { get; set; }
        public string TotalProfitString { get; set; }

        public string LongFloatProfitByDateString { get; set; }
        public string ShortFloatProfitByDateString { get; set; }

        public string LongFloatProfitByTradeString { get; set; }
        public string ShortFloatProfitByTradeString { get; set; }
        public string OpenAmountString { get; set; }
        public string CloseAmountString { get; set; }
        public string TdBSPnLString { get; set; }

        /// <summary>
        /// Greeks come as a total plus Td and Yd parts, each with display text; which of them a
        /// merge refreshes depends on the snapshot type handled in update.
        /// </summary>
        public decimal PosDelta { get; set; }
        public decimal TdPosDelta { get; set; }
        public decimal YdPosDelta { get; set; }

        public decimal DDelta { get; set; }
        public decimal TdDDelta { get; set; }
        public decimal YdDDelta { get; set; }
        public decimal DGamma { get; set; }
        public decimal TdDGamma { get; set; }
        public decimal YdDGamma { get; set; }
        public decimal DVega { get; set; }
        public decimal TdDVega { get; set; }
        public decimal YdDVega { get; set; }
        public decimal DTheta { get; set; }
        public decimal DLongTheta { get; set; }//期权合成持仓的多头Theta和空头Theta
        public decimal DShortTheta { get; set; }
        public decimal TdDTheta { get; set; }
        public decimal YdDTheta { get; set; }
        public decimal DRho { get; set; }
        public decimal TdDRho { get; set; }
        public decimal YdDRho { get; set; }
        /// <summary>
        /// Time value and theoretical P&amp;L, with their long, short, Td and Yd splits, are
        /// refreshed only by Position and Review snapshots.
        /// </summary>
        public decimal TimeValue { get; set; }
        public decimal LongTimeValue { get; set; }
        public decimal ShortTimeValue { get; set; }
        public decimal TdTimeValue { get; set; }
        public decimal YdTimeValue { get; set; }
        public decimal TheoPnL { get; set; }
        public decimal TdBSTheoPnL { get; set; }
        public decimal TdBuyTheoPnL { get; set; }
        public decimal TdSellTheoPnL { get; set; }
        public decimal YdTheoPnL { get; set; }
        public decimal YdLongTheoPnL { get; set; }//期权合成持仓的多头Theo盈亏和空头Theo盈亏
        public decimal YdShortTheoPnL { get; set; }
        public string PosDeltaString { get; set; }
        public string TdPosDeltaString { get; set; }
        public string YdPosDeltaString { get; set; }
        public string DDeltaString { get; set; }
        public string TdDDeltaString { get; set; }
        public string YdDDeltaString { get; set; }
        public string DGammaString { get; set; }
        public string TdDGammaString { get; set; }
        public string YdDGammaString { get; set; }
        public string DVegaString { get; set; }
        public string TdDVegaString { get; set; }
        public string YdDVegaString { get; set; }
        public string DThetaString { get; set; }
        public string DLongThetaString { get; set; }
        public string DShortThetaString { get; set; }
        public string TdDThetaString { get; set; }
        public string YdDThetaString { get; set; }
        public string DRhoString { get; set; }
        public string TdDRhoString { get; set; }
        public string YdDRhoString { get; set; }
        public string TimeValueString { get; set; }
        public string LongTimeValueString { get; set; }
        public string ShortTimeValueString { get; set; }
        public string TdTimeValueString { get; set; }
        public string YdTimeValueString { get; set; }
        public string TheoPnLString { get; set; }
        public string TdBSTheoPnLString { get; set; }
        public string TdBuyTheoPnLString { get; set; }
        public string TdSellTheoPnLString { get; set; }
        public string YdTheoPnLString { get; set; }
        public string YdLongTheoPnLString { get; set; }
        public string YdShortTheoPnLString { get; set; }

        //二阶期权greeks
        public decimal DCharm { get; set; }
        public decimal DVanna { get; set; }
        public decimal DVomma { get; set; }
        public decimal DSpeed { get; set; }
        public decimal DZomma { get; set; }
        public string DCharmString { get; set; }
        public string DVannaString { get; set; }
        public string DVommaString { get; set; }
        public string DSpeedString { get; set; }
        public string DZommaString { get; set; }
        /// <summary>
        /// Copied by update for every snapshot type, after the type-specific groups.
        /// </summary>
        public string Underlying { get; set; }
        /// <summary>
        /// Settable only from this class or a subclass. Neither update nor clone transfers it, so a
        /// clone starts with false.
        /// </summary>
        public bool IsSim { get; protected set; }

        /// <summary>
        /// Child positions listed under this row. Replacing the collection through the setter
        /// raises PropertyChanged, while update keeps the same instance and only changes its
        /// contents, so a view bound to the collection stays attached across merges.
        /// </summary>
        public ObservableCollection<Position> DetailData
        {
            get { return _detailData; }
            set { SetProperty(ref _detailData, value); }
        }

        /// <summary>
        /// Static four-slot format string, with a five-slot sibling below, that nothing in this
        /// class fills. The slots are joined by hyphens, so formatting the values a, b, c and d
        /// yields a-b-c-d.
        /// </summary>
        public static string KeyFormat
        {
            get { return "{0}-{1}-{2}-{3}"; }
        }
        public static string KeyFormat2
        {
            get { return "{0}-{1}-{2}-{3}-{4}"; }
        }

        /// <summary>
        /// Joins six parts with hyphens in a fixed order, and enum arguments format as their member
        /// name when the value is defined. For Exchange E, Symbol S, BrokerID B and AccountID A the
        /// result is E-S-B-A-&lt;bsType&gt;-&lt;openClose&gt;. A null string part leaves an empty
        /// segment, as in -S-B-A-.... The string is built fresh on each call and is independent of
        /// the Key property returned by the parameterless overload.
        /// </summary>
        public string ToPositionKey(BSType bsType, OpenCloseType openClose)
        {
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}",Exchange, Symbol, BrokerID, AccountID, bsType, openClose);
        }

        /// <summary>
        /// Fills the shared account format with Exchange, BrokerID and AccountID in that order, so
        /// every row of one account on one exchange builds the same string whatever its symbol.
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, AccountID);
        }

        /// <summary>
        /// Two-part key without the exchange, so the same broker and account on different exchanges
        /// share one channel key; BrokerID B and AccountID A give B-A.
        /// </summary>
        public string ToChannelKey()
        {
            return String.Format("{0}-{1}", BrokerID, AccountID);
        }

        /// <summary>
        /// Returns the stored Key as assigned, not a value computed from the other fields; it holds
        /// whatever the last assignment, update or clone put there.
        /// </summary>
        public string ToPositionKey()
        {
            return Key;
        }

        /// <summary>
        /// Public backing field; writing it directly skips SetProperty, raises no notification and
        /// leaves Time showing the previous timestamp.
        /// </summary>
        public DateTime _transactionTimeUTC;
        public DateTime TransactionTimeUTC
        {
            get { return _transactionTimeUTC; }
            set
            {
                // Runs before Time is rebuilt, so listeners see the TransactionTimeUTC change
                // first and the Time change second.
                SetProperty(ref _transactionTimeUTC, value);
                // Keeps only the 24-hour clock part and drops the date, so 14:05:09.750 on any day
                // becomes 14:05:09; the colon follows the current culture's time separator. Time
                // is reassigned even when the timestamp did not change, but its own SetProperty
                // raises nothing if the text is the same.
                Time = TransactionTimeUTC.ToString("HH:mm:ss");
            }
        }

        /// <summary>
        /// Plain int field with no notification; update copies it only from Base and Review
        /// snapshots, while clone copies it always.
        /// </summary>
        public int OpenDateUTC;

        private string _Time;
        /// <summary>
        /// Display text normally written by the TransactionTimeUTC setter. Neither update nor clone
        /// copies it directly; it is regenerated when they assign TransactionTimeUTC, which
        /// overwrites any value written here by hand.
        /// </summary>
        public string Time
        {
            get { return _Time; }
            set { SetProperty(ref _Time, value); }
        }

        /// <summary>
        /// Merges another snapshot into this row in place. Identity and contract fields, Underlying
        /// and the DetailData contents are copied on every call; the figures in between depend on
        /// the incoming iUpdateType, and any field the given type does not carry keeps its previous
        /// value.
        /// </summary>
        public void update(IPositionTemplate position)
        {
            var posi = position as Position;
            // Any other IPositionTemplate implementation, or null, makes the call a silent no-op
            // that leaves this row unchanged.
            if (posi == null) return;
            Key = posi.Key;
            // Overwritten before branching, but the tests below read posi.iUpdateType, so this
            // order does not affect which block runs.
            iUpdateType = posi.iUpdateType;
            LoginID = posi.LoginID;
            UserName = posi.UserName;
            BrokerID = posi.BrokerID;
            BrokerName = posi.BrokerName;
            AccountID = posi.AccountID;
            AccountName = posi.ShowAccount;
            ShowAccount = posi.ShowAccount;
            SymbolType = posi.SymbolType;
            Symbol = posi.Symbol;
            ProductShowName = posi.ProductShowName;
            SymbolA = posi.SymbolA;
            SymbolB = posi.SymbolB;
            SpreadType = posi.SpreadType;
            Exchange = posi.Exchange;
            Security = posi.Security;
            Security2 = posi.Security2;
            Month = posi.Month;
            Month2 = posi.Month2;
            CallPut = posi.CallPut;
            CallPut2 = posi.CallPut2;
            Strike = posi.Strike;
            Strike2 = posi.Strike2;
            IsMultiLegs = posi.IsMultiLegs;
            BSType = posi.BSType;
            BSType1 = posi.BSType1;
            BSType2 = posi.BSType2;
            BuySell = posi.BuySell;
            Strike = posi.Strike;
            Strike2 = posi.Strike2;
            // Goes through the property setter, so Time is regenerated and both raise
            // PropertyChanged when they change.
            TransactionTimeUTC = posi.TransactionTimeUTC;
            #region 模拟盘
            // A Sim snapshot is handled on its own: it copies only this subset and skips both
            // blocks in the else branch, so margins, settlement prices and the Td and Yd figures
            // keep whatever earlier snapshots left.
            if (posi.iUpdateType == (int)RtnPosiType.Sim)
            {
                // Sim quantities cover the totals and today's buy and sell counts only;
                // TodayLongQty, YdLongQty, Covered, frozen and available counts are untouched.
                Quantity = posi.Quantity;
                SumLongQty = posi.SumLongQty;
                SumShortQty = posi.SumShortQty;
                TodayBuyQty = posi.TodayBuyQty;
                TodaySellQty =posi.TodaySellQty;
                TdBSPnL = posi.TdBSPnL;
                FloatProfitByDate = posi.FloatProfitByDate;
                LongAvgPrice = posi.LongAvgPrice;
                ShortAvgPrice = posi.ShortAvgPrice;
                TdBSPnLString = posi.TdBSPnLString;
                FloatProfitByDateString = posi.FloatProfitByDateString;
                LongAvgPriceString = posi.LongAvgPriceString;
                ShortAvgPriceString = posi.ShortAvgPriceString;

                // Only the total greeks come from a Sim snapshot; the Td and Yd parts, long and
                // short theta, time value and theoretical P&L stay as the last Position or Review
                // snapshot left them.
                PosDelta = posi.PosDelta;
                DDelta = posi.DDelta;
                DGamma = posi.DGamma;
                DVega = posi.DVega;
                DTheta = posi.DTheta;
                DRho = posi.DRho;
                PosDeltaString = posi.PosDeltaString;
                DDeltaString = posi.DDeltaString;
                DGammaString = posi.DGammaString;
                DVegaString = posi.DVegaString;
                DThetaString = posi.DThetaString;
                DRhoString = posi.DRhoString;
            }
                
            #endregion
            else
            {
                #region 底仓
                // These two ifs are independent, so a Review snapshot passes both and copies the
                // Base fields and then the Position fields, while Base or Position alone copies
                // only its own block. A value matching none of Sim, Base, Position or Review
                // copies nothing in this branch.
                if (posi.iUpdateType == (int)RtnPosiType.Base || posi.iUpdateType == (int)RtnPosiType.Review)
                {
                    // OpenDateUTC and the margin, settlement and currency fields come only from
                    // here, so a feed of Position snapshots alone never changes them.
                    OpenDateUTC = posi.OpenDateUTC;
                    OpenVolume = posi.OpenVolume;
                    CloseVolume = posi.CloseVolume;
                    OpenAmount = posi.OpenAmount;
                    CloseAmount = posi.CloseAmount;
                    Commission = posi.Commission;
                    UsedMargin = posi.UsedMargin;
                    PreMargin = posi.PreMargin;
                    FrozenMargin = posi.FrozenMargin;
                    SettlementPrice = posi.SettlementPrice;
                    PrevSettlementPrice = posi.PrevSettlementPrice;
                    LongFrozenAmount = posi.LongFrozenAmount;
                    ShortFrozenAmount = posi.ShortFrozenAmount;
                    OpenAmountString = posi.OpenAmountString;
                    CloseAmountString = posi.CloseAmountString;
                    CommissionString = posi.CommissionString;
                    UsedMarginString = posi.UsedMarginString;
                    PreMarginString = posi.PreMarginString;
                    FrozenMarginString = posi.FrozenMarginString;
                    SettlementPriceString = posi.SettlementPriceString;
                    PrevSettlementPriceString = posi.PrevSettlementPriceString;
                    LongFrozenAmountString = posi.LongFrozenAmountString;
                    ShortFrozenAmountString = posi.ShortFrozenAmountString;
                    CurrencyToClient = posi.CurrencyToClient;
                    Currency = posi.Currency;
                    HedgeFlag = posi.HedgeFlag;
                }
                #endregion
                #region 成交
                // Position and Review snapshots refresh quantities, prices, profit figures and
                // every greek, including the Td and Yd parts and the second-order greeks. For
                // example, a Base snapshot followed by a Position snapshot leaves this object
                // holding the margins from the first and the quantities from the second.
                if (posi.iUpdateType == (int)RtnPosiType.Position || posi.iUpdateType == (int)RtnPosiType.Review)
                {
                    Quantity = posi.Quantity;
                    Covered = posi.Covered;
                    SumLongQty = posi.SumLongQty;
                    SumShortQty = posi.SumShortQty;
                    TodayLongQty = posi.TodayLongQty;
                    TodayShortQty = posi.TodayShortQty;
                    YdLongQty = posi.YdLongQty;
                    YdShortQty = posi.YdShortQty;
                    WorkingLong = posi.WorkingLong;
                    WorkingShort = posi.WorkingShort;
                    TodayBuyQty = posi.TodayBuyQty;
                    TodaySellQty = posi.TodaySellQty;
                    TodayTotalQty = posi.TodayTotalQty;

                    LongFrozen = posi.LongFrozen;
                    ShortFrozen = posi.ShortFrozen;
                    LockExecFrozen = posi.LockExecFrozen;
                    LongAvailable = posi.LongAvailable;
                    ShortAvailable = posi.ShortAvailable;

                    TodayNetQty = posi.TodayNetQty;
                    TodayQty = posi.TodayQty;
                    YQty = posi.YQty;
                    TdOpenQty = posi.TdOpenQty;
                    TdCloseQty = posi.TdCloseQty;
                    YdOrgLongQty = posi.YdOrgLongQty;
                    YdOrgShortQty = posi.YdOrgShortQty;
                    YdOrgQty = posi.YdOrgQty;
                    /************委托按量均价************/
                    AveragePrice = posi.AveragePrice;
                    OpenPrice = posi.OpenPrice;
                    LongAvgPrice = posi.LongAvgPrice;
                    ShortAvgPrice = posi.ShortAvgPrice;
                    LongOpenPrice = posi.LongOpenPrice;
                    ShortOpenPrice = posi.ShortOpenPrice;
                    TodayBuyAvgPrice = posi.TodayBuyAvgPrice;
                    TodaySellAvgPrice = posi.TodaySellAvgPrice;
                    TodayNetAvgPrice = posi.TodayNetAvgPrice;
                    OpenCost = posi.OpenCost;
                    PositionCost = posi.PositionCost;
                    // FloatProfitByDate, LongAvgPrice and ShortAvgPrice are also written by the
                    // Sim branch, so they follow whichever of the two snapshot kinds arrived last.
                    FloatProfitByDate = posi.FloatProfitByDate;
                    FloatProfitByTrade = posi.FloatProfitByTrade;
                    CloseProfitByTrade = posi.CloseProfitByTrade;
                    CloseProfitByDate = posi.CloseProfitByDate;
                    TodayProfit = posi.TodayProfit;
                    TotalProfit = posi.TotalProfit;
                    LongFloatProfitByDate = posi.LongFloatProfitByDate;
                    ShortFloatProfitByDate = posi.ShortFloatProfitByDate;
                    LongFloatProfitByTrade = posi.LongFloatProfitByTrade;
                    ShortFloatProfitByTrade = posi.ShortFloatProfitByTrade;
                    MarketPrice = posi.MarketPrice;
                    TdBuyAvgPrice = posi.TdBuyAvgPrice;
                    TdSellAvgPrice = posi.TdSellAvgPrice;
                    TdBSPnL = posi.TdBSPnL;
                    TdBuyPnL = posi.TdBuyPnL;
                    TdSellPnL = posi.TdSellPnL;
                    YdOrgPnL = posi.YdOrgPnL;
                    YdOrgLongPnL = posi.YdOrgLongPnL;
                    YdOrgShortPnL = posi.YdOrgShortPnL;
                    AveragePriceString = posi.AveragePriceString;
                    OpenPriceString = posi.OpenPriceString;
                    LongAvgPriceString = posi.LongAvgPriceString;
                    ShortAvgPriceString = posi.ShortAvgPriceString;
                    LongOpenPriceString = posi.LongOpenPriceString;
                    ShortOpenPriceString = posi.ShortOpenPriceString;
                    TodayBuyAvgPriceString = posi.TodayBuyAvgPriceString;
                    TodaySellAvgPriceString = posi.TodaySellAvgPriceString;
                    TodayNetAvgPriceString = posi.TodayNetAvgPriceString;
                    
                    OpenCostString = posi.OpenCostString;
                    PositionCostString = posi.PositionCostString;
                    FloatProfitByDateString = posi.FloatProfitByDateString;
                    FloatProfitByTradeString = posi.FloatProfitByTradeString;
                    CloseProfitByTradeString = posi.CloseProfitByTradeString;
                    CloseProfitByDateString = posi.CloseProfitByDateString;
                    TodayProfitString = posi.TodayProfitString;
                    TotalProfitString = posi.TotalProfitString;
                    LongFloatProfitByDateString = posi.LongFloatProfitByDateString;
                    ShortFloatProfitByDateString = posi.ShortFloatProfitByDateString;
                    LongFloatProfitByTradeString = posi.LongFloatProfitByTradeString;
                    ShortFloatProfitByTradeString = posi.ShortFloatProfitByTradeString;
                    MarketPriceString = posi.MarketPriceString;
                    FloatProfitByDatePercentString = posi.FloatProfitByDatePercentString;
                    FloatProfitByTradePercentString = posi.FloatProfitByTradePercentString;
                    TdBuyAvgPriceString = posi.TdBuyAvgPriceString;
                    TdSellAvgPriceString = posi.TdSellAvgPriceString;

                    PositionLeverageRatioString = posi.PositionLeverageRatioString;

                    PosDelta = posi.PosDelta;
                    TdPosDelta = posi.TdPosDelta;
                    YdPosDelta = posi.YdPosDelta;

                    DDelta = posi.DDelta;
                    TdDDelta = posi.TdDDelta;
                    YdDDelta = posi.YdDDelta;
                    DGamma = posi.DGamma;
                    TdDGamma = posi.TdDGamma;
                    YdDGamma = posi.YdDGamma;
                    DVega = posi.DVega;
                    TdDVega = posi.TdDVega;
                    YdDVega = posi.YdDVega;
                    DTheta = posi.DTheta;
                    DLongTheta = posi.DLongTheta;
                    DShortTheta = posi.DShortTheta;
                    TdDTheta = posi.TdDTheta;
                    YdDTheta = posi.YdDTheta;
                    DRho = posi.DRho;
                    TdDRho = posi.TdDRho;
                    YdDRho = posi.YdDRho;
                    TimeValue = posi.TimeValue;
                    LongTimeValue = posi.LongTimeValue;
                    ShortTimeValue = posi.ShortTimeValue;
                    TdTimeValue = posi.TdTimeValue;
                    YdTimeValue = posi.YdTimeValue;
                    TheoPnL = posi.TheoPnL;
                    TdBSTheoPnL = posi.TdBSTheoPnL;
                    TdBuyTheoPnL = posi.TdBuyTheoPnL;
                    TdSellTheoPnL = posi.TdSellTheoPnL;
                    YdTheoPnL = posi.YdTheoPnL;
                    YdLongTheoPnL = posi.YdLongTheoPnL;
                    YdShortTheoPnL = posi.YdShortTheoPnL;
                    PosDeltaString = posi.PosDeltaString;
                    TdPosDeltaString = posi.TdPosDeltaString;
                    YdPosDeltaString = posi.YdPosDeltaString;
                    DDeltaString = posi.DDeltaString;
                    TdDDeltaString = posi.TdDDeltaString;
                    YdDDeltaString = posi.YdDDeltaString;
                    DGammaString = posi.DGammaString;
                    TdDGammaString = posi.TdDGammaString;
                    YdDGammaString = posi.YdDGammaString;
                    DVegaString = posi.DVegaString;
                    TdDVegaString = posi.TdDVegaString;
                    YdDVegaString = posi.YdDVegaString;
                    DThetaString = posi.DThetaString;
                    DLongThetaString = posi.DLongThetaString;
                    DShortThetaString = posi.DShortThetaString;
                    TdDThetaString = posi.TdDThetaString;
                    YdDThetaString = posi.YdDThetaString;
                    DRhoString = posi.DRhoString;
                    TdDRhoString = posi.TdDRhoString;
                    YdDRhoString = posi.YdDRhoString;
                    TimeValueString = posi.TimeValueString;
                    LongTimeValueString = posi.LongTimeValueString;
                    ShortTimeValueString = posi.ShortTimeValueString;
                    TdTimeValueString = posi.TdTimeValueString;
                    YdTimeValueString = posi.YdTimeValueString;
                    TheoPnLString = posi.TheoPnLString;
                    TdBSTheoPnLString = posi.TdBSTheoPnLString;
                    TdBuyTheoPnLString = posi.TdBuyTheoPnLString;
                    TdSellTheoPnLString = posi.TdSellTheoPnLString;
                    YdTheoPnLString = posi.YdTheoPnLString;
                    YdLongTheoPnLString = posi.YdLongTheoPnLString;
                    YdShortTheoPnLString = posi.YdShortTheoPnLString;
                    // Second-order greeks come only from Position and Review snapshots; a Sim or
                    // Base snapshot leaves them unchanged.
                    DCharm = posi.DCharm;
                    DVanna = posi.DVanna;
                    DVomma = posi.DVomma;
                    DSpeed = posi.DSpeed;
                    DZomma = posi.DZomma;
                    DCharmString = posi.DCharmString;
                    DVannaString = posi.DVannaString;
                    DVommaString = posi.DVommaString;
                    DSpeedString = posi.DSpeedString;
                    DZommaString = posi.DZommaString;
                }
                #endregion
            }
            // Runs after the type-specific branches, so every snapshot type, Sim included,
            // overwrites Underlying.
            Underlying = posi.Underlying;
            // The reference check covers the shared-collection case: clone hands its DetailData
            // instance to the copy, and if the two are later merged, Clear would empty the very
            // list about to be enumerated and every child would be lost. When the instances
            // differ, the existing collection is kept and refilled, so observers see one reset
            // followed by one add per child.
            if (!ReferenceEquals(DetailData, posi.DetailData))
            {
                DetailData.Clear();
                // The children added are the same Position objects as in the source, not copies,
                // so later changes to them show in both rows; a null source DetailData throws here
                // because it is enumerated.
                foreach (var p in posi.DetailData)
                {
                    DetailData.Add(p);
                }
            }
        }

        /// <summary>
        /// Returns a new Position with every data field copied regardless of iUpdateType, unlike
        /// update, which copies by type. The copy is shallow for DetailData, because both objects
        /// share one collection instance. IsSim, StrikeString, Strike2String and SpreadTypeString
        /// are not carried over, and Time is rebuilt from TransactionTimeUTC rather than copied.
        /// </summary>
        public IPositionTemplate clone()
        {
            // Starts with its own empty DetailData, which is replaced by the source's collection
            // at the end.
            var posi = new Position();
            posi.Key = Key;
            posi.iUpdateType = iUpdateType;
            posi.LoginID = LoginID;
            posi.UserName = UserName;
            posi.BrokerID = BrokerID;
            posi.BrokerName = BrokerName;
            posi.AccountID = AccountID;
            posi.AccountName = ShowAccount;
            posi.ShowAccount = ShowAccount;
            posi.SymbolType = SymbolType;
            posi.Symbol = Symbol;
            posi.ProductShowName = ProductShowName;
            posi.SymbolA = SymbolA;
            posi.SymbolB = SymbolB;
            posi.SpreadType = SpreadType;
            posi.Exchange = Exchange;
            posi.Security = Security;
            posi.Security2 = Security2;
            posi.Month = Month;
            posi.Month2 = Month2;
            posi.CallPut = CallPut;
            posi.CallPut2 = CallPut2;
            posi.CurrencyToClient = CurrencyToClient;
            posi.Currency = Currency;
            posi.Strike = Strike;
            posi.Strike2 = Strike2;
            // Assigned through the setter, so the copy's Time is regenerated from the timestamp.
            posi.TransactionTimeUTC = TransactionTimeUTC;
            posi.IsMultiLegs = IsMultiLegs;
            posi.BSType = BSType;
            posi.BSType1 = BSType1;
            posi.BSType2 = BSType2;
            posi.BuySell = BuySell;
            posi.Strike = Strike;
            posi.Strike2 = Strike2;
            // Base-type fields such as OpenDateUTC and the margins are copied here without regard
            // to which snapshot type last filled them.
            posi.OpenDateUTC = OpenDateUTC;
            posi.OpenVolume = OpenVolume;
            posi.CloseVolume = CloseVolume;
            posi.OpenAmount = OpenAmount;
            posi.CloseAmount = CloseAmount;
            posi.Commission = Commission;
            posi.UsedMargin = UsedMargin;
            posi.PreMargin = PreMargin;
            posi.FrozenMargin = FrozenMargin;
            posi.SettlementPrice = SettlementPrice;
            posi.PrevSettlementPrice = PrevSettlementPrice;
            posi.LongFrozenAmount = LongFrozenAmount;
            posi.ShortFrozenAmount = ShortFrozenAmount;
            posi.OpenAmountString = OpenAmountString;
            posi.CloseAmountString = CloseAmountString;
            posi.CommissionString = CommissionString;
            posi.UsedMarginString = UsedMarginString;
            posi.PreMarginString = PreMarginString;
            posi.FrozenMarginString = FrozenMarginString;
            posi.SettlementPriceString = SettlementPriceString;
            posi.PrevSettlementPriceString = PrevSettlementPriceString;
            posi.LongFrozenAmountString = LongFrozenAmountString;
            posi.ShortFrozenAmountString = ShortFrozenAmountString;
            posi.HedgeFlag = HedgeFlag;
            posi.Quantity = Quantity;
            posi.Covered = Covered;
            posi.SumLongQty = SumLongQty;
            posi.SumShortQty = SumShortQty;
            posi.TodayLongQty = TodayLongQty;
            posi.TodayShortQty = TodayShortQty;
            posi.YdLongQty = YdLongQty;
            posi.YdShortQty = YdShortQty;
            posi.WorkingLong = WorkingLong;
            posi.WorkingShort = WorkingShort;
            posi.TodayBuyQty = TodayBuyQty;
            posi.TodaySellQty = TodaySellQty;
            posi.TodayTotalQty = TodayTotalQty;
            posi.LongFrozen = LongFrozen;
            posi.ShortFrozen = ShortFrozen;
            posi.LockExecFrozen = LockExecFrozen;
            posi.LongAvailable = LongAvailable;
            posi.ShortAvailable = ShortAvailable;
            posi.TodayNetQty = TodayNetQty;
            posi.TodayQty = TodayQty;
            posi.YQty = YQty;
            posi.TdOpenQty = TdOpenQty;
            posi.TdCloseQty = TdCloseQty;
            posi.YdOrgLongQty = YdOrgLongQty;
            posi.YdOrgShortQty = YdOrgShortQty;
            posi.YdOrgQty = YdOrgQty;
            /************委托按量均价************/
            posi.AveragePrice = AveragePrice;
            posi.OpenPrice = OpenPrice;
            posi.LongAvgPrice = LongAvgPrice;
            posi.ShortAvgPrice = ShortAvgPrice;
            posi.LongOpenPrice = LongOpenPrice;
            posi.ShortOpenPrice = ShortOpenPrice;
            posi.TodayBuyAvgPrice = TodayBuyAvgPrice;
            posi.TodaySellAvgPrice = TodaySellAvgPrice;
            posi.TodayNetAvgPrice = TodayNetAvgPrice;
            posi.OpenCost = OpenCost;
            posi.PositionCost = PositionCost;
            posi.FloatProfitByDate = FloatProfitByDate;
            posi.FloatProfitByTrade = FloatProfitByTrade;
            posi.CloseProfitByTrade = CloseProfitByTrade;
            posi.CloseProfitByDate = CloseProfitByDate;
            posi.TodayProfit = TodayProfit;
            posi.TotalProfit = TotalProfit;
            posi.LongFloatProfitByDate = LongFloatProfitByDate;
            posi.ShortFloatProfitByDate = ShortFloatProfitByDate;
            posi.LongFloatProfitByTrade = LongFloatProfitByTrade;
            posi.ShortFloatProfitByTrade = ShortFloatProfitByTrade;
            posi.MarketPrice = MarketPrice;
            posi.TdBuyAvgPrice = TdBuyAvgPrice;
            posi.TdSellAvgPrice = TdSellAvgPrice;
            posi.TdBSPnL = TdBSPnL;
            posi.TdBuyPnL = TdBuyPnL;
            posi.TdSellPnL = TdSellPnL;
            posi.YdOrgPnL = YdOrgPnL;
            posi.YdOrgLongPnL = YdOrgLongPnL;
            posi.YdOrgShortPnL = YdOrgShortPnL;
            posi.AveragePriceString = AveragePriceString;
            posi.OpenPriceString = OpenPriceString;
            posi.LongAvgPriceString = LongAvgPriceString;
            posi.ShortAvgPriceString = ShortAvgPriceString;
            posi.LongOpenPriceString = LongOpenPriceString;
            posi.ShortOpenPriceString = ShortOpenPriceString;
            posi.TodayBuyAvgPriceString = TodayBuyAvgPriceString;
            posi.TodaySellAvgPriceString = TodaySellAvgPriceString;
            posi.TodayNetAvgPriceString = TodayNetAvgPriceString;
            posi.OpenCostString = OpenCostString;
            posi.PositionCostString = PositionCostString;
            posi.FloatProfitByDateString = FloatProfitByDateString;
            posi.FloatProfitByTradeString = FloatProfitByTradeString;
            posi.CloseProfitByTradeString = CloseProfitByTradeString;
            posi.CloseProfitByDateString = CloseProfitByDateString;
            posi.TodayProfitString = TodayProfitString;
            posi.TotalProfitString = TotalProfitString;
            posi.LongFloatProfitByDateString = LongFloatProfitByDateString;
            posi.ShortFloatProfitByDateString = ShortFloatProfitByDateString;
            posi.LongFloatProfitByTradeString = LongFloatProfitByTradeString;
            posi.ShortFloatProfitByTradeString = ShortFloatProfitByTradeString;
            posi.MarketPriceString = MarketPriceString;
            posi.FloatProfitByDatePercentString = FloatProfitByDatePercentString;
            posi.FloatProfitByTradePercentString = FloatProfitByTradePercentString;
            posi.TdBuyAvgPriceString = TdBuyAvgPriceString;
            posi.TdSellAvgPriceString = TdSellAvgPriceString;
            posi.PositionLeverageRatioString = PositionLeverageRatioString;
            posi.TdBSPnLString = TdBSPnLString;

            posi.PosDelta = PosDelta;
            posi.TdPosDelta = TdPosDelta;
            posi.YdPosDelta = YdPosDelta;

            posi.DDelta = DDelta;
            posi.TdDDelta = TdDDelta;
            posi.YdDDelta = YdDDelta;
            posi.DGamma = DGamma;
            posi.TdDGamma = TdDGamma;
            posi.YdDGamma = YdDGamma;
            posi.DVega = DVega;
            posi.TdDVega = TdDVega;
            posi.YdDVega = YdDVega;
            posi.DTheta = DTheta;
            posi.DLongTheta = DLongTheta;
            posi.DShortTheta = DShortTheta;
            posi.TdDTheta = TdDTheta;
            posi.YdDTheta = YdDTheta;
            posi.DRho = DRho;
            posi.TdDRho = TdDRho;
            posi.YdDRho = YdDRho;
            posi.TimeValue = TimeValue;
            posi.LongTimeValue = LongTimeValue;
            posi.ShortTimeValue = ShortTimeValue;
            posi.TdTimeValue = TdTimeValue;
            posi.YdTimeValue = YdTimeValue;
            posi.TheoPnL = TheoPnL;
            posi.TdBSTheoPnL = TdBSTheoPnL;
            posi.TdBuyTheoPnL = TdBuyTheoPnL;
            posi.TdSellTheoPnL = TdSellTheoPnL;
            posi.YdTheoPnL = YdTheoPnL;
            posi.YdLongTheoPnL = YdLongTheoPnL;
            posi.YdShortTheoPnL = YdShortTheoPnL;
            posi.PosDeltaString = PosDeltaString;
            posi.TdPosDeltaString = TdPosDeltaString;
            posi.YdPosDeltaString = YdPosDeltaString;
            posi.DDeltaString = DDeltaString;
            posi.TdDDeltaString = TdDDeltaString;
            posi.YdDDeltaString = YdDDeltaString;
            posi.DGammaString = DGammaString;
            posi.TdDGammaString = TdDGammaString;
            posi.YdDGammaString = YdDGammaString;
            posi.DVegaString = DVegaString;
            posi.TdDVegaString = TdDVegaString;
            posi.YdDVegaString = YdDVegaString;
            posi.DThetaString = DThetaString;
            posi.DLongThetaString = DLongThetaString;
            posi.DShortThetaString = DShortThetaString;
            posi.TdDThetaString = TdDThetaString;
            posi.YdDThetaString = YdDThetaString;
            posi.DRhoString = DRhoString;
            posi.TdDRhoString = TdDRhoString;
            posi.YdDRhoString = YdDRhoString;
            posi.TimeValueString = TimeValueString;
            posi.LongTimeValueString = LongTimeValueString;
            posi.ShortTimeValueString = ShortTimeValueString;
            posi.TdTimeValueString = TdTimeValueString;
            posi.YdTimeValueString = YdTimeValueString;
            posi.TheoPnLString = TheoPnLString;
            posi.TdBSTheoPnLString = TdBSTheoPnLString;
            posi.TdBuyTheoPnLString = TdBuyTheoPnLString;
            posi.TdSellTheoPnLString = TdSellTheoPnLString;
            posi.YdTheoPnLString = YdTheoPnLString;
            posi.YdLongTheoPnLString = YdLongTheoPnLString;
            posi.YdShortTheoPnLString = YdShortTheoPnLString;
            posi.DCharm = DCharm;
            posi.DVanna = DVanna;
            posi.DVomma = DVomma;
            posi.DSpeed = DSpeed;
            posi.DZomma = DZomma;
            posi.DCharmString = DCharmString;
            posi.DVannaString = DVannaString;
            posi.DVommaString = DVommaString;
            posi.DSpeedString = DSpeedString;
            posi.DZommaString = DZommaString;

            posi.Underlying = Underlying;
            // Shares the collection rather than copying it, so adding or removing children through
            // either object changes both; update's reference check relies on spotting exactly this
            // sharing.
            posi.DetailData = DetailData;
            
            return posi;
        }
    }
}
