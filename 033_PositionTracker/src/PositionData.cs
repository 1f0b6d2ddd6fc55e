/*
 * Holds one row of a WPF position grid as a bindable object. The Position constructor derives the
 * row's identity: a normalized strike, a product code, a group name and a finer symbol category.
 * It then calls Update, which copies quantities, average prices, Greeks and profit figures.
 * Update(PositionData) copies the same set from another row with the same key and ends with a
 * batch of change notifications. Setters notify their own and dependent display names through
 * Notify, and pick brushes or integer color codes from the sign of a value; many values are kept
 * as preformatted text, each with a Sort_ twin parsed back to a number for column sorting. Changes
 * to today's buy/sell quantities, their average prices or lContractPrice rerun CalcTdProfit, and
 * SetDigit, SetAvgDigit and SetMulti only re-raise notifications so bindings re-read text after
 * display settings in Common change.
 */
using Newtonsoft.Json;
using PositionTracker.Views;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Utilities;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Position = Puzzle.Predefine.Domains.Services.Order.Position;

namespace PositionTracker
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand. Almost every setter compares the new value with
    /// the stored one and returns early when they are equal. Assigning the same value again
    /// therefore raises nothing and skips any recoloring or CalcTdProfit call that setter would
    /// make.
    /// </summary>
    public class PositionData : INotifyPropertyChanged
    {
        #region Private 變數

        /// <summary>
        /// Floating profit text as delivered by the source. The setters below raise no
        /// PropertyChanged for these two names, so their cells refresh through the notification
        /// batch at the end of Update(PositionData).
        /// </summary>
        private string _FloatProfitByDateString;
        private string _FloatProfitByTradeString;
        /// <summary>
        /// Sum of today's and yesterday's theoretical P&amp;L. Update(Position) turns
        /// decimal.MinValue inputs into 0 before summing into this field.
        /// </summary>
        private decimal _TheoyPNL;
        private bool _HasPrice;
        /// <summary>
        /// Starts true, so a new row counts as shown. Writing this public field directly bypasses
        /// the IsShow setter, so it neither notifies nor adds or removes the row from the view
        /// model's grouping summaries.
        /// </summary>
        public bool _IsShow = true;
        private bool _IsExpanded;
        private string _Product = "";
        private string _ProductName = "";
        /// <summary>
        /// The three percent texts start as "-", the text shown until OpenPL or another caller
        /// computes a ratio.
        /// </summary>
        private string _OpenPLPercent = "-";
        private string _DayPLPercent = "-";
        private string _NetPLPercent = "-";
        /// <summary>
        /// Every brush field starts at one of the view's static Par brushes (BG_ for backgrounds,
        /// FG_ for text). A row shows the neutral color until a setter picks an Up or Down brush
        /// from a value's sign.
        /// </summary>
        private SolidColorBrush _ColorSettlementPrice = PositionTrackerView.FG_Par;

        private SolidColorBrush _FTdProfitColor = PositionTrackerView.FG_Par;
        /// <summary>
        /// -1 means no last contract price yet. While this stays at or below zero, CalcTdProfit
        /// returns without touching TdProfit in both unbalanced buy/sell branches.
        /// </summary>
        private decimal _lContractPrice = -1;

        private SolidColorBrush _TheoryBPLColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _TimeValueColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FTimeValueColor = PositionTrackerView.FG_Par;

        /// <summary>
        /// Both start at decimal.MinValue, the sentinel several getters in this class render as
        /// "-".
        /// </summary>
        public decimal oridaypl = decimal.MinValue;
        public decimal oriopenpl = decimal.MinValue;

        private SolidColorBrush _Par_Color = PositionTrackerView.FG_Par;
        private SolidColorBrush _FTheoryBPLColor = PositionTrackerView.FG_Par;
        private SolidColorBrush _TheoryPLColor = PositionTrackerView.FG_Par;
        private SolidColorBrush _FTodayProfitColor = PositionTrackerView.FG_Par;

        private SolidColorBrush _FTheoyPNLColor = PositionTrackerView.FG_Par;

        /// <summary>
        /// Set once in the constructor from Position.ToPositionKey. Both Update overloads compare
        /// against it to reject data for another position, and the PositionKey setter is empty, so
        /// it cannot change afterwards except by cloning.
        /// </summary>
        private string _PositionKey;
        private string _Account;
        private string _AccountName;
        private string _LongShort;
        /// <summary>
        /// Both Update overloads write this field directly rather than through AvgPrice, so those
        /// refreshes raise no AvgPrice or AvgPriceString notification.
        /// </summary>
        private decimal _AvgPrice;
        private decimal _OpenPrice;
        private decimal _DayPL;
        /// <summary>
        /// The string fields from here down hold text as supplied by the source or a caller;
        /// display getters further down decide how empty text or "-" is shown.
        /// </summary>
        private string _NetPL;
        private string _MarketPriceString;
        private string _QtyTimeValueString;
        private string _EndDate;
        private string _HV20;
        private string _BIV;
        private string _SIV;
        private string _PIV;
        private decimal _Delta;
        private decimal _Gamma;
        private decimal _Theta;
        private decimal _Vega;
        private decimal _Rho;
        private decimal _CloseProfitByDate;
        /// <summary>
        /// Keeps the strike text as given by the source. _Strike, declared further down, holds the
        /// normalized form built in the constructor.
        /// </summary>
        private string _StrikePrice;
        private string _RealValue;
        private decimal _TimeValue;
        private string _PositionCost;
        private string _TradingPrice;
        private string _MarketValue;
        private string _Theory;
        private string _Liquidation;
        private string _Future;
        private string _FutureName;
        private string _FutureTradingPrice;
        private string _FutureSettlementPrice;
        private string _FuturePrevSettlementPrice;
        private string _FutureChange;
        private string _FutureChangePercent;
        private string _UsedMargin;
        private string _FrozenMargin;
        private string _Commission;
        /// <summary>
        /// Integer color codes are plain numbers that the view maps to colors; this class assigns
        /// none of them except through their setters.
        /// </summary>
        private int _ColorAvgPrice;
        private int _ColorFuture;
        private bool _EnableAnalysis;
        private bool _IsDetail;
        private int _WorkingLong;
        private int _WorkingShort;
        private string _Time;
        private SolidColorBrush _ColorTodayProfit;
        /// <summary>
        /// Raw product computed by CalcTdProfit. The TdProfit getter divides it by 10^10 on every
        /// read, while equality checks in the setter use this raw value.
        /// </summary>
        private decimal _TdProfit;
        private decimal _DTimeValue;
        private decimal _LongTimeValue;
        private decimal _ShortTimeValue;
        private decimal _Theta_LongTimeValue;
        private decimal _Theta_ShortTimeValue;
        private decimal _DGamma;
        private decimal _DVega;
        private decimal _DTheta;
        private decimal _DRho;
        /// <summary>
        /// Has no sentinel initializer, so it starts at 0, and ETheoryString shows a formatted zero
        /// rather than "-" until it is assigned.
        /// </summary>
        private decimal ETheory;

        #endregion Private 變數

        /// <summary>
        /// 淺層拷貝一個Position_Data用於畫面顯示
        /// </summary>
        /// <returns></returns>
        public PositionData Clone()
        {
            // MemberwiseClone copies every field as it stands. Reference members such as brushes
            // and the viewModel reference are shared with the original, and the PropertyChanged
            // delegate field is copied too, so handlers attached to the original at clone time
            // also receive the clone's notifications.
            return (PositionData)this.MemberwiseClone();
        }

        /// <summary>
        /// 設定各有算位數的資料
        /// </summary>
        public void SetAvgDigit()
        {
            // Only raises notifications. AvgPriceString, TdBuyAvgPriceString and
            // TdSellAvgPriceString work out their decimal places from the tick size and
            // Common.ShowDigitLength on each read, so this is how bound cells pick up a changed
            // digit setting. The other names return stored text and are simply re-read.
            Notify("LongAvgPriceString");
            Notify("TdSellAvgPriceString");
            Notify("TdBuyAvgPriceString");
            Notify("OpenPriceString");
            Notify("AvgPriceString");
            Notify("ShortAvgPriceString");
        }

        /// <summary>
        /// 設定有算位數的資料
        /// </summary>
        public void SetDigit()
        {
            // Re-raises change notifications for formatted amounts and Greeks whose getters branch
            // on Common.Detail_int (N0 versus N) or similar display settings. Calling it after
            // toggling such a setting refreshes the bound text without changing any stored value.
            Notify("QtyDTheta");
            Notify("QtyDTimeValue");
            Notify("QtyDDelta");
            Notify("QtyDGamma");
            Notify("QtyDRho");
            Notify("QtyDVega");
            Notify("TheoryPLString");
            Notify("DayPLString");
            Notify("OpenCost");
            Notify("OpenPLString");
            Notify("NetPL");
            Notify("PositionCost");
            Notify("MarketValue");
            Notify("UsedMargin");
            Notify("FrozenMargin");
            Notify("Commission");
            Notify("MarksMargin");
            Notify("PreMargin");
            Notify("FrozenCash");
            Notify("CashIn");
            Notify("InOutValueString");
            Notify("CloseProfitByDate");
            Notify("CloseProfitByTrade");
            Notify("StrikeFrozenAmount");
            Notify("PositionDelta");
            Notify("LongFrozenAmountStriing");
            Notify("ShortFrozenAmountString");
            Notify("OpenAmount");
            Notify("CloseAmount");
            Notify("TodayProfitString");
            Notify("ETheoryString");
            Notify("TdProfitString");
        }

        /// <summary>
        /// 設定商品乘數及小數位數
        /// </summary>
        /// <param name="str"></param>
        public void SetMulti(string str)
        {
            // Maps a Greek name to its Qty-prefixed display name and notifies that name. The match
            // is case-sensitive, and any other string, including null, falls through without
            // raising anything.
            switch (str)
            {
                case "Delta":
                    {
                        Notify("QtyDelta");
                        break;
                    }
                case "Gamma":
                    {
                        Notify("QtyGamma");
                        break;
                    }
                case "Vega":
                    {
                        Notify("QtyVega");
                        break;
                    }
                case "Theta":
                    {
                        Notify("QtyTheta");
                        break;
                    }
                case "Rho":
                    {
                        Notify("QtyRho");
                        break;
                    }
            }
        }

        #region 建構式

        /// <summary>
        /// Parameterless constructor; every field keeps its initializer, so PositionKey is null and
        /// the Update overloads accept only a source whose key is also null.
        /// </summary>
        public PositionData()
        {
        }

        /// <summary>
        /// 新增一個新的PositionRow=========>新
        /// </summary>
        /// <param name="pos"></param>
        public PositionData(Position pos)
        {
            // Identity values go straight into backing fields, so construction raises no
            // PropertyChanged; no handler can be attached yet at this point.
            _PositionKey = pos.ToPositionKey();
            _Account = pos.AccountID;
            _AccountName = pos.AccountName;
            _StrikePrice = pos.StrikeString;
            _CallPut = pos.CallPut;
            _Exchange = pos.Exchange;
            _ProductName = pos.ProductShowName;
            _Symbol = pos.Symbol;
            _Month = pos.Month;
            // AccountID is a separate auto-property holding the same value as _Account.
            AccountID = pos.AccountID;
            SymbolType = pos.SymbolType;

            // Derives PosSymbolType. Stocks and futures map one to one, while options split on
            // CallPut: "C" gives OptionsCall and "P" gives OptionsPut. An option with any other
            // CallPut, or a SymbolType outside these three cases, leaves PosSymbolType at its enum
            // default.
            switch (pos.SymbolType)
            {
                case SymbolType.Stock:
                    PosSymbolType = PosSymbolType.Stock;
                    break;

                case SymbolType.Futures:
                    PosSymbolType = PosSymbolType.Futures;
                    break;

                case SymbolType.Options:

                    if (pos.CallPut == "C")
                    {
                        PosSymbolType = PosSymbolType.OptionsCall;
                    }
                    else if (pos.CallPut == "P")
                    {
                        PosSymbolType = PosSymbolType.OptionsPut;
                    }
                    break;
            }

            if (SymbolType == SymbolType.Options)
            {
                // Normalizes an option strike for display. When a '.' appears after the first
                // character, trailing zeros are trimmed and then a bare trailing dot: "18000.00" →
                // "18000." → "18000", and "102.50" → "102.5". Text without such a dot is kept as
                // given.
                if (_StrikePrice.IndexOf(".") > 0)
                {
                    _Strike = pos.StrikeString.TrimEnd('0');
                    _Strike = _Strike.TrimEnd('.');
                }
                else
                {
                    _Strike = _StrikePrice;
                }
                // Thousands separators are removed after trimming, so "18,000.00" ends as "18000".
                // IndexOf > 0 means only commas past the first character trigger the replacement.
                if (_Strike.IndexOf(",") > 0)
                {
                    _Strike = _Strike.Replace(",", "");
                }
            }
            else
            {
                // Non-option symbols keep the strike text unchanged, whatever it holds.
                _Strike = pos.StrikeString;
            }

            _FTimeValueColor = PositionTrackerView.FG_Par;
            // prifix acts only as a flag for how _Product is cut from Security below. It can
            // become non-empty only for options whose instrument info carries a SetPRIADJ value.
            string prifix = "";
            if (pos.SymbolType == SymbolType.Options)
            {
                prifix = TCoreAPI.Util.GetInstrumentInfo(pos.Symbol).SetPRIADJ;

                if (Utility.IsNullOrEmpty(_StrikePrice))
                {
                    // When the source gave no strike text, it is rebuilt from the numeric strike
                    // divided by 1,000,000, e.g. 18,000,000,000 → "18000". This runs after _Strike
                    // was built, so only _StrikePrice receives the rebuilt text.
                    _StrikePrice = String.Format("{0}", (pos.Strike / 1000000).ToString());
                }
            }
            // With an empty prifix, the product code is the whole Security; otherwise its last
            // character is dropped, e.g. Security "ABC" gives Product "AB". An empty Security in
            // that second case makes Substring throw ArgumentOutOfRangeException.
            if (Utility.IsNullOrEmpty(prifix))
                _Product = pos.Security; //IF
            else
                _Product = pos.Security.Substring(0, pos.Security.Length - 1); //TX

            // Security itself is kept unchanged, separately from the possibly shortened _Product.
            Security = pos.Security;

            // The group name comes from the module's symbol-to-class map when the symbol is a key
            // there. Otherwise it is "Exchange.Product", e.g. exchange "X" with product "AB" gives
            // "X.AB".
            if (PositionTrackerModule._mapFutToClassType.ContainsKey(_Symbol))
                GroupName = PositionTrackerModule._mapFutToClassType[_Symbol];
            else
                GroupName = string.Format("{0}.{1}", pos.Exchange, _Product);

            // Fills the trading figures through the regular refresh path. The key check inside
            // passes because _PositionKey was just built from this same Position.
            Update(pos);
        }

        /// <summary>
        /// Refreshes the row from a Position and silently ignores one whose key differs. Most
        /// values go to backing fields or plain auto-properties without notification, and unlike
        /// the PositionData overload there is no notification batch at the end. Values routed
        /// through properties (today's quantities, time values, Greeks, FloatProfitByTradeString,
        /// TodayProfit, TheoyPNL) do run their setter side effects.
        /// </summary>
        public void Update(Position pos)
        {
            //如果進來的Position與本身的Position Key不同則不處理
            if (_PositionKey != pos.ToPositionKey()) return;
            #region INIT
            _AvgPrice = pos.AveragePrice;
            _LongAvgPrice = pos.LongAvgPrice;
            _ShortAvgPrice = pos.ShortAvgPrice;
            _UsedMargin = pos.UsedMarginString;
            _FrozenMargin = pos.FrozenMarginString;
            _Commission = pos.CommissionString;
            _SettlementPrice = pos.SettlementPriceString;
            _PrevSettlementPrice = pos.PrevSettlementPriceString;

            // Quantity, SumLongQty, SumShortQty, TdOpenQty and TodayNetQty are plain or
            // private-set auto-properties, so these assignments notify nothing.
            Quantity = pos.Quantity;
            SumLongQty = pos.SumLongQty;
            SumShortQty = pos.SumShortQty;
            _TodayLongQty = pos.TodayLongQty;
            _TodayShortQty = pos.TodayShortQty;
            // Yesterday quantities are taken from the source's YdOrg fields.
            _YdLongQty = pos.YdOrgLongQty;
            _YdShortQty = pos.YdOrgShortQty;
            TdOpenQty = pos.TdOpenQty;
            TodayNetQty = pos.TodayNetQty;
            // The TodayBuyQty and TodaySellQty setters each call CalcTdProfit when their value
            // changes. When both change, today's profit is computed twice, the first time with the
            // new buy count and the previous sell count.
            TodayBuyQty = pos.TodayBuyQty;
            TodaySellQty = pos.TodaySellQty;
            // Total is the sum of both sides regardless of direction, e.g. 3 bought and 2 sold
            // gives 5.
            TodayTotalQty = pos.TodayBuyQty + pos.TodaySellQty;
            // Working quantities and Covered are written to backing fields, so their own
            // notifications do not fire from here.
            _WorkingLong = pos.WorkingLong;
            _WorkingShort = pos.WorkingShort;
            _Covered = pos.Covered;
            _LongAvgPriceString = pos.LongAvgPriceString;
            _ShortAvgPriceString = pos.ShortAvgPriceString;
            _OpenPriceString = pos.OpenPriceString;
            _MarketPriceString = pos.MarketPriceString;
            PositionDeltaString = pos.PosDeltaString;
            // Time value and Greek setters notify only their Qty display names, and only when the
            // value actually changes.
            DTimeValue = pos.TimeValue;
            LongTimeValue = pos.LongTimeValue;
            ShortTimeValue = pos.ShortTimeValue;
            DDelta = pos.DDelta;
            DGamma = pos.DGamma;
            DVega = pos.DVega;
            DTheta = pos.DTheta;
            DRho = pos.DRho;
            DCharm = pos.DCharm;
            DVanna = pos.DVanna;
            DVomma = pos.DVomma;
            DSpeed = pos.DSpeed;
            DZomma = pos.DZomma;
            LongTheta = pos.DLongTheta;
            ShortTheta = pos.DShortTheta;

            // Preformatted time value and Greek text is copied as delivered; the Qty*String and
            // D*String auto-properties raise nothing.
            _QtyTimeValueString = pos.TimeValueString;
            QtyDeltaString = pos.DDeltaString;
            QtyGammaString = pos.DGammaString;
            QtyVegaString = pos.DVegaString;
            QtyThetaString = pos.DThetaString;
            QtyRhoString = pos.DRhoString;
            DCharmString = pos.DCharmString;
            DVannaString = pos.DVannaString;
            DVommaString = pos.DVommaString;
            DSpeedString = pos.DSpeedString;
            DZommaString = pos.DZommaString;

            // FloatProfitByTradeString goes through its setter, which also picks FTheoryBPLColor
            // from the sign of the parsed text.
            FloatProfitByDateString = pos.FloatProfitByDateString;
            FloatProfitByTradeString = pos.FloatProfitByTradeString;
            // CloseProfitByDate (the string property) and _CloseProfitByDate (a decimal field) are
            // different members, holding the text and numeric forms of the same figure.
            CloseProfitByDate = pos.CloseProfitByDateString;
            _CloseProfitByDate = pos.CloseProfitByDate;
            FloatProfitByDate = pos.FloatProfitByDate;
            FloatProfitByTrade = pos.FloatProfitByTrade;
            DCloseProfitByDate = pos.CloseProfitByDate;
            DCloseProfitByTrade = pos.CloseProfitByTrade;
            // decimal.MinValue from the source means no value. It becomes 0 so TodayProfit's
            // coloring and formatting work on a real number, and the row shows 0 in the par color.
            TodayProfit = (pos.TodayProfit == decimal.MinValue) ? 0 : pos.TodayProfit;

            // Today's and yesterday's theoretical P&L get the same MinValue-to-0 treatment before
            // being stored and summed. For example, td 1,200.4 and yd -200 give TheoyPNL 1,000.4
            // and TheoyPNLString "1,000", since N0 rounds to a whole number with group separators.
            decimal td = (pos.TdBSTheoPnL == decimal.MinValue) ? 0 : pos.TdBSTheoPnL;
            TdBSTheoPnL = td;
            decimal yd = (pos.YdTheoPnL == decimal.MinValue) ? 0 : pos.YdTheoPnL;
            YdOrgTheoPnL = yd;

            TheoyPNL = td + yd;
            TheoyPNLString = TheoyPNL.ToString("N0");

            // TdBSPnL is copied as is, without the MinValue mapping applied to the theoretical
            // values above.
            TdBSPnL = pos.TdBSPnL;
            #endregion INIT
        }

        /// <summary>
        /// Copies trading figures from another row with the same key, then raises a fixed list of
        /// notifications for the text columns it changed; a row with another key is ignored. It
        /// reads values the source has already stored, so no MinValue-to-0 mapping is repeated.
        /// Margins, commission and settlement prices are not part of this copy.
        /// </summary>
        public void Update(PositionData pos)
        {
            //如果進來的Position與本身的Position Key不同則不處理
            if (_PositionKey != pos.PositionKey) return;
            // _AvgPrice is read from the source's field, while the rest go through public getters;
            // for the average price and open price strings those getters return the stored text
            // unchanged.
            _AvgPrice = pos._AvgPrice;
            _LongAvgPrice = pos.LongAvgPrice;
            Quantity = pos.Quantity;
            SumLongQty = pos.SumLongQty;
            SumShortQty = pos.SumShortQty;
            _TodayLongQty = pos.TodayLongQty;
            _TodayShortQty = pos.TodayShortQty;
            // These read the source's YdLongQty and YdShortQty, which Update(Position) filled from
            // the YdOrg fields.
            _YdLongQty = pos.YdLongQty;
            _YdShortQty = pos.YdShortQty;
            TdOpenQty = pos.TdOpenQty;
            TodayNetQty = pos.TodayNetQty;
            TodayBuyQty = pos.TodayBuyQty;
            TodaySellQty = pos.TodaySellQty;
            TodayTotalQty = pos.TodayBuyQty + pos.TodaySellQty;
            _WorkingLong = pos.WorkingLong;
            _WorkingShort = pos.WorkingShort;
            _Covered = pos.Covered;
            _LongAvgPriceString = pos.LongAvgPriceString;
            _ShortAvgPriceString = pos.ShortAvgPriceString;
            _OpenPriceString = pos.OpenPriceString;
            _MarketPriceString = pos.MarketPriceString;
            PositionDeltaString = pos.PositionDeltaString;
            DTimeValue = pos.DTimeValue;
            LongTimeValue = pos.LongTimeValue;
            ShortTimeValue = pos.ShortTimeValue;
            DDelta = pos.DDelta;
            DGamma = pos.DGamma;
            DVega = pos.DVega;
            DTheta = pos.DTheta;
            DRho = pos.DRho;
            DCharm = pos.DCharm;
            DVanna = pos.DVanna;
            DVomma = pos.DVomma;
            DSpeed = pos.DSpeed;
            DZomma = pos.DZomma;
            LongTheta = pos.LongTheta;
            ShortTheta = pos.ShortTheta;

            _QtyTimeValueString = pos._QtyTimeValueString;
            QtyDeltaString = pos.QtyDeltaString;
            QtyGammaString = pos.QtyGammaString;
            QtyVegaString = pos.QtyVegaString;
            QtyThetaString = pos.QtyThetaString;
            QtyRhoString = pos.QtyRhoString;
            DCharmString = pos.DCharmString;
            DVannaString = pos.DVannaString;
            DVommaString = pos.DVommaString;
            DSpeedString = pos.DSpeedString;
            DZommaString = pos.DZommaString;

            FloatProfitByDateString = pos.FloatProfitByDateString;
            FloatProfitByTradeString = pos.FloatProfitByTradeString;
            // The source getter turns empty text into "-", so copying from a row without a value
            // leaves this row holding the literal "-" rather than null.
            CloseProfitByDate = pos.CloseProfitByDate;
            _CloseProfitByDate = pos._CloseProfitByDate;
            FloatProfitByDate = pos.FloatProfitByDate;
            FloatProfitByTrade = pos.FloatProfitByTrade;
            DCloseProfitByDate = pos.DCloseProfitByDate;
            DCloseProfitByTrade = pos.DCloseProfitByTrade;
            // Copied as stored. If the source still holds decimal.MinValue, this row shows "-"
            // through TodayProfitString.
            TodayProfit = pos.TodayProfit;

            TdBSTheoPnL = pos.TdBSTheoPnL;
            YdOrgTheoPnL = pos.YdOrgTheoPnL;
            // Recomputed from the two copied parts rather than copied, with the same N0 formatting
            // as the other overload.
            TheoyPNL = TdBSTheoPnL + YdOrgTheoPnL;
            TheoyPNLString = TheoyPNL.ToString("N0");

            TdBSPnL = pos.TdBSPnL;

            // The list covers the text columns whose backing fields or auto-properties were
            // written above. Values not listed, such as TodayLongQty, refresh only through their
            // own setters or SetDigit.
            Notify("Quantity");
            Notify("SumLongQty");
            Notify("SumShortQty");
            Notify("LongAvgPriceString");
            Notify("ShortAvgPriceString");
            Notify("OpenPriceString");
            Notify("MarketPriceString");
            Notify("PositionDeltaString");
            Notify("QtyDeltaString");
            Notify("QtyGammaString");
            Notify("QtyVegaString");
            Notify("QtyThetaString");
            Notify("QtyRhoString");

            Notify("DCharmString");
            Notify("DVannaString");
            Notify("DVommaString");
            Notify("DSpeedString");
            Notify("DZommaString");

            Notify("QtyTimeValueString");
            Notify("FloatProfitByDateString");
            Notify("FloatProfitByTradeString");

            Notify("TheoyPNLString");
        }

        #endregion 建構式

        /// <summary>
        /// Fixed at construction from the symbol map or Exchange.Product; as a plain auto-property,
        /// later changes raise nothing.
        /// </summary>
        public string GroupName { get; set; }

        private bool _isGroup;

        /// <summary>
        /// Stores the flag without raising PropertyChanged, so a binding does not see later
        /// changes.
        /// </summary>
        public bool IsGroup
        {
            get { return _isGroup; }
            set
            {
                if (_isGroup == value) return;
                _isGroup = value;
            }
        }

        /// <summary>
        /// A real change calls viewModel.DoExpand(this) before notifying, so the view model sees
        /// the new state first. A row without an attached viewModel only notifies.
        /// </summary>
        public bool IsExpanded
        {
            get { return _IsExpanded; }

            set
            {
                if (_IsExpanded == value) return;
                _IsExpanded = value;
                if (viewModel != null) viewModel.DoExpand(this);
                Notify("IsExpanded");
            }
        }

        /// <summary>
        /// Back-reference to the owning view model, assigned from outside. When it is null,
        /// IsExpanded and IsShow skip their view model calls; Clone copies the same reference.
        /// </summary>
        public PositionTracker.ViewModels.PositionTrackerViewModel viewModel;
        private bool _isBlock;

        /// <summary>
        /// Like IsGroup, stores the flag with no notification.
        /// </summary>
        public bool IsBlock
        {
            get { return _isBlock; }
            set
            {
                if (_isBlock == value) return;
                _isBlock = value;
            }
        }

        /// <summary>
        /// Plain auto-property; setting it raises nothing.
        /// </summary>
        public int ChidlRows { get; set; }

        public string Security { get; set; }

        public SymbolType SymbolType { get; set; }
        /// <summary>
        /// Finer category set by the constructor's switch; an option whose CallPut is neither "C"
        /// nor "P" keeps the enum default.
        /// </summary>
        public PosSymbolType PosSymbolType { get; set; }

        public string EndDate { get; set; }

        public string QtyDeltaString { get; set; }
        public string QtyGammaString { get; set; }
        public string QtyVegaString { get; set; }
        public string QtyThetaString { get; set; }
        public string QtyRhoString { get; set; }

        public string DCharmString { get; set; }
        public string DVannaString { get; set; }
        public string DVommaString { get; set; }
        public string DSpeedString { get; set; }
        public string DZommaString { get; set; }
        /// <summary>
        /// Written by both Update overloads right after TheoyPNL and notified only by the batch in
        /// Update(PositionData).
        /// </summary>
        public string TheoyPNLString { get; set; }

        public decimal DCharm { get; set; }
        public decimal DVanna { get; set; }
        public decimal DVomma { get; set; }
        public decimal DSpeed { get; set; }
        public decimal DZomma { get; set; }

        /// <summary>
        /// No code here assigns it, so it stays null unless a caller sets it.
        /// </summary>
        public SolidColorBrush DefaultPLColor { get; set; }
        public decimal FloatProfitByDate { get; set; }
        public decimal FloatProfitByTrade { get; set; }
        public decimal DCloseProfitByDate { get; set; }
        public decimal DCloseProfitByTrade { get; set; }
        public int TodayNetQty { get; set; }
        public int WorkingLong { get; set; }
        public int WorkingShort { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal LongTheta { get; set; }
        public decimal ShortTheta { get; set; }
        public decimal TdBSPnL { get; set; }
        public decimal TdBSTheoPnL { get; set; }
        public decimal YdOrgTheoPnL { get; set; }

        /// <summary>
        /// Stores the text only, with no notification and no coloring, unlike the by-trade twin
        /// below.
        /// </summary>
        public string FloatProfitByDateString
        {
            get
            {
                return _FloatProfitByDateString;
            }
            set
            {
                if (_FloatProfitByDateString == value) return;
                _FloatProfitByDateString = value;
            }
        }

        public string FloatProfitByTradeString
        {
            get
            {
                return _FloatProfitByTradeString;
            }
            set
            {
                if (_FloatProfitByTradeString == value) return;
                _FloatProfitByTradeString = value;
                decimal FloatProfitByTradeVal;
                // Picks FTheoryBPLColor from the sign of the text: "1,250.00" is positive and
                // gives FG_Up, "0" gives FG_Par, "-80" gives FG_Down. Unparsable or null text
                // leaves TryParse's out value at 0 and so picks the par brush; the string property
                // itself is not notified here.
                decimal.TryParse(_FloatProfitByTradeString, out FloatProfitByTradeVal);
                if (FloatProfitByTradeVal > 0)
                {
                    FTheoryBPLColor = PositionTrackerView.FG_Up;
                }
                else if (FloatProfitByTradeVal == 0)
                {
                    FTheoryBPLColor = PositionTrackerView.FG_Par;
                }
                else
                {
                    FTheoryBPLColor = PositionTrackerView.FG_Down;
                }
            }
        }

        public string AccountID { get; set; }
        public int Quantity { get; set; }

        /// <summary>
        /// The sign of the value picks FTheoyPNLColor, and assigning the same value skips
        /// recoloring. TheoyPNLString is a separate auto-property, which both Update overloads set
        /// right after this.
        /// </summary>
        public decimal TheoyPNL
        {
            get
            {
                return _TheoyPNL;
            }
            set
            {
                if (_TheoyPNL == value) return;
                _TheoyPNL = value;
                if (value > 0)
                {
                    FTheoyPNLColor = PositionTrackerView.FG_Up;
                }
                else if (value == 0)
                {
                    FTheoyPNLColor = PositionTrackerView.FG_Par;
                }
                else
                {
                    FTheoyPNLColor = PositionTrackerView.FG_Down;
                }
            }
        }

        public decimal TdProfit
        {
            // Reading divides the raw stored value by 10^10, e.g. a stored 9,000,000,000,000 reads
            // as 900. The setter's equality test and storage work on the raw value.
            get { return _TdProfit / 10000000000; }
            set
            {
                if (_TdProfit == value) return;
                _TdProfit = value;
                Notify("TdProfit");
                // Coloring reads the scaled value back through the getter. Dividing by a positive
                // constant keeps the sign, so the brush follows the sign of the raw product.
                var _val = TdProfit;
                if (_val > 0)
                {
                    FTdProfitColor = PositionTrackerView.FG_Up;
                }
                else if (_val == 0)
                {
                    FTdProfitColor = PositionTrackerView.FG_Par;
                }
                else
                {
                    FTdProfitColor = PositionTrackerView.FG_Down;
                }
                Notify("TdProfitString");
            }
        }

        /// <summary>
        /// Text brush for the today-profit cell; changed only by the TdProfit setter in this class.
        /// </summary>
        public SolidColorBrush FTdProfitColor
        {
            get { return _FTdProfitColor; }
            set
            {
                if (_FTdProfitColor == value) return;
                _FTdProfitColor = value;
                Notify("FTdProfitColor");
            }
        }

        /// <summary>
        /// Each change recomputes TdProfit, because any unmatched part of today's quantity is
        /// valued at this price.
        /// </summary>
        public decimal lContractPrice
        {
            get { return _lContractPrice; }
            set
            {
                if (_lContractPrice == value) return;
                _lContractPrice = value;
                Notify("lContractPrice");
                CalcTdProfit();
            }
        }

        /// <summary>
        /// Computes today's profit from today's buy/sell quantities and average prices. Any
        /// unmatched quantity is valued at lContractPrice, and the total is multiplied by the
        /// symbol's point value. It runs from the setters of TodayBuyQty, TodaySellQty,
        /// TdBuyAvgPrice, TdSellAvgPrice and lContractPrice, and stores the result raw through
        /// TdProfit.
        /// </summary>
        private void CalcTdProfit()
        {
            try
            {
                // The point value per symbol is looked up once through instrument info and cached
                // in the shared Common.PointValues map, which every later calculation for that
                // symbol reads.
                if (!Common.PointValues.ContainsKey(this.Symbol))
                {
                    lock (Common.PointValues)
                    {
                        Common.PointValues.Add(this.Symbol, Convert.ToDecimal(TCoreAPI.Util.GetInstrumentInfo(this.Symbol).PointValue));
                    }
                }

                // Negative average prices are clamped to 0 as loss (sell side) and price (buy
                // side). A sentinel such as decimal.MinValue on a side with no trades then
                // contributes 0 to the unbalanced branches.
                decimal loss = TdSellAvgPrice < 0 ? 0 : TdSellAvgPrice;
                decimal price = TdBuyAvgPrice < 0 ? 0 : TdBuyAvgPrice;
                //當日多(空)單數量大於(小於)當日空(多)單數量
                if (TodayBuyQty == TodaySellQty)
                {
                    // Balanced day: every bought unit has a sold one, so profit is (sell avg - buy
                    // avg) × sold qty × point value. For example, 2 bought at 100 and 2 sold at
                    // 105 with point value 50 give 5 × 2 × 50 = 500 raw. Zero quantity on both
                    // sides gives 0. This branch subtracts the unclamped buy average.
                    TdProfit = ((loss - TdBuyAvgPrice) * TodaySellQty) * Common.PointValues[this.Symbol];
                }
                else if (TodayBuyQty < TodaySellQty)
                {
                    // More sold than bought. Matched units give (sell avg - buy avg) × bought qty,
                    // and the extra sold units give (sell avg - last) × excess. Buy 1 at 100, sell
                    // 3 at 105, last 103, point value 1 gives 5 × 1 + 2 × 2 = 9. Without a
                    // positive last price, TdProfit keeps its previous value.
                    if (lContractPrice <= 0) return;
                    TdProfit = ((loss - price) * TodayBuyQty + (loss - lContractPrice) * Math.Abs(TodayBuyQty - TodaySellQty)) * Common.PointValues[this.Symbol];
                }
                else
                {
                    // More bought than sold. Matched units give (sell avg - buy avg) × sold qty,
                    // and the extra bought units give (last - buy avg) × excess. Buy 3 at 100,
                    // sell 1 at 104, last 102, point value 1 gives 4 × 1 + 2 × 2 = 8. A
                    // non-positive last price again returns early.
                    if (lContractPrice <= 0) return;
                    TdProfit = ((loss - price) * TodaySellQty + (lContractPrice - price) * Math.Abs(TodayBuyQty - TodaySellQty)) * Common.PointValues[this.Symbol];
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed instrument lookup, is logged twice: first the
                // three price inputs, then the message with stack trace. TdProfit keeps its prior
                // value.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.E, null, new string[] { "TdBuyAvgPrice" + TdBuyAvgPrice + "TdSellAvgPrice" + TdSellAvgPrice + "lContractPrice" + lContractPrice });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.E, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Always reads as an empty string and ignores assignments.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// Notified on change, but nothing in this class reads it; callers set it as a flag.
        /// </summary>
        public bool HasPrice
        {
            get
            {
                return _HasPrice;
            }
            set
            {
                if (_HasPrice == value) return;
                _HasPrice = value;
                Notify("HasPrice");
            }
        }

        public bool IsShow
        {
            get { return _IsShow; }
            set
            {
                if (_IsShow != value)
                {
                    _IsShow = value;
                    // Only a real change calls the view model: hiding removes the row from
                    // contract grouping summaries, and showing adds it back, both passing true.
                    // PropertyChanged for IsShow is raised on every assignment, even when the
                    // value did not change.
                    if (viewModel != null && value == false) viewModel.DoRemoveContractGroupingSummary(this, true);
                    if (viewModel != null && value == true) viewModel.DoContractGroupingSummary(this, true);
                }

                Notify("IsShow");
            }
        }

        private float _Last;

        /// <summary>
        /// A float, unlike the decimal prices elsewhere in the row, so it carries float precision.
        /// </summary>
        public float Last
        {
            get { return _Last; }
            set
            {
                if (_Last == value) return;
                _Last = value;
                Notify("Last");
            }
        }

        /// <summary>
        /// The setter discards assignments, keeping the key fixed for the Update guards; only the
        /// constructor, or a clone, provides it.
        /// </summary>
        public string PositionKey
        {
            get { return _PositionKey; }
            set { }
        }

        public string Account
        {
            get { return _Account; }
            // Account and AccountName both notify the combined name ShowAccount rather than their
            // own, so a binding on ShowAccount refreshes when either part changes.
            set
            {
                if (_Account == value) return;
                _Account = value;
                Notify("ShowAccount");
            }
        }

        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (_AccountName == value) return;
                _AccountName = value;
                Notify("ShowAccount");
            }
        }

        public string Product
        {
            get { return _Product; }
            set
            {
                if (_Product == value) return;
                _Product = value;
                Notify("Product");
            }
        }

        /// <summary>
        /// Backed by _ProductName and notifying "ProductName", not "ProductShowName".
        /// </summary>
        public string ProductShowName
        {
            get { return _ProductName; }
            set
            {
                if (_ProductName == value) return;
                _ProductName = value;
                Notify("ProductName");
            }
        }

        private string _Underlying;

        public string Underlying
        {
            get { return _Underlying; }
            set
            {
                if (_Underlying == value) return;
                _Underlying = value;
                Notify("Underlying");
            }
        }

        public string LongShort
        {
            get
            {
                // Maps the stored side code to localized text. "1" gives the Buy resource (default
                // "Buy") followed by an ideographic space; "2" gives an ideographic space and then
                // the Sell resource, padding the two words toward opposite sides. Any other code,
                // including null, shows empty, and the setter compares and stores the raw code.
                if (_LongShort == "1")
                {
                    return $"{(I4Framework.Func.GetResource("TradeReport.k49", "Buy")).ToString()}　";
                }
                else if (_LongShort == "2")
                {
                    return $"　{(I4Framework.Func.GetResource("TradeReport.k50", "Sell")).ToString()}";
                }
                return "";
            }
            set
            {
                if (_LongShort == value) return;
                _LongShort = value;
                Notify("LongShort");
            }
        }

        /// <summary>
        /// Numeric sort key for the quantity column; assignments are ignored.
        /// </summary>
        public decimal Sort_QtyString
        {
            get { return this.Quantity; }
            set { }
        }

        /// <summary>
        /// 整體均價
        /// </summary>
        public decimal AvgPrice
        {
            get
            {
                return _AvgPrice;
            }
            set
            {
                if (_AvgPrice == value) return;
                _AvgPrice = value;
                Notify("AvgPrice");
                Notify("AvgPriceString");
            }
        }

        public string AvgPriceString
        {
            get
            {
                // For symbols containing TC.F2, TC.O2 or TC.FO, the tick size comes from leg
                // SymbolA, or from SymbolB when SymbolA equals "", instead of the symbol itself.
                string _symbol = this.Symbol;
                if (_symbol.Contains("TC.F2") || _symbol.Contains("TC.O2") || _symbol.Contains("TC.FO"))
                {
                    if (SymbolA != "")
                    {
                        _symbol = SymbolA;
                    }
                    else if (SymbolB != "")
                    {
                        _symbol = SymbolB;
                    }
                }

                var info = TCoreAPI.Util.GetInstrumentInfo(_symbol);
                int _Digit = -1;
                decimal NEW_TICK;
                NEW_TICK = 0;
                // Decimal places come from the tick size text. "0.05" gives 2; "0.50" keeps its
                // parsed scale and also gives 2; "5" gives 0; unparsable text leaves -1.
                if (decimal.TryParse(info.TickSize, out NEW_TICK))
                {
                    string _str = NEW_TICK.ToString();
                    if (_str.IndexOf('.') > 0)
                    {
                        _Digit = _str.Length - _str.IndexOf('.') - 1;
                    }
                    else
                    {
                        _Digit = 0;
                    }
                }
                // Common.ShowDigitLength is added on top, e.g. tick 0.05 with 1 extra digit
                // formats as N3, so 101.25 shows as "101.250".
                var _d = _Digit + Common.ShowDigitLength;

                return AvgPrice.ToString("N" + _d);
            }
            set { }
        }

        private bool _TheoryPLRound;

        /// <summary>
        /// A real change notifies "TheoryPL" only; the stored flag itself is not notified.
        /// </summary>
        public bool TheoryPLRound
        {
            get
            {
                return _TheoryPLRound;
            }
            set
            {
                if (_TheoryPLRound == value) return;
                _TheoryPLRound = value;
                Notify("TheoryPL");
            }
        }

        /// <summary>
        /// Background brush paired with FTheoryBPLColor; no code in this class changes it after
        /// initialization.
        /// </summary>
        public SolidColorBrush TheoryBPLColor
        {
            get
            {
                return _TheoryBPLColor;
            }
            set
            {
                if (_TheoryBPLColor == value) return;
                _TheoryBPLColor = value;
                Notify("TheoryBPLColor");
            }
        }

        private decimal _OpenPL;

        /// <summary>
        /// 帳戶浮動損益
        /// </summary>
        public decimal OpenPL
        {
            get
            {
                return _OpenPL;
            }
            set
            {
                if (_OpenPL == value) return;
                _OpenPL = value;
                Notify("OpenPL");
                Notify("OpenPLString");
                Notify("Sort_OpenPL");

                // Color code for the open trade equity cell: 0 for zero, 1 for a gain, 2 for a
                // loss.
                if (_OpenPL == 0)
                {
                    ColorOTE = 0;
                }
                else if (_OpenPL > 0)
                {
                    ColorOTE = 1;
                }
                else
                {
                    ColorOTE = 2;
                }

                decimal m;
                m = 0;
                // The percentage uses the displayed OpenCost text, which decimal.TryParse reads
                // with thousands separators allowed, so "10,000.00" parses to 10000. "-" or empty
                // text fails, leaves m at 0 and shows "-".
                decimal.TryParse(OpenCost, out m);
                if (m == 0)
                {
                    OpenPLPercent = "-";
                }
                else
                {
                    // long.MinValue is the no-value sentinel for OpenPL and shows "-". Otherwise
                    // OpenPL 250 over cost 10,000 gives 250 / 10000 × 100 = 2.50, shown as
                    // "2.50%". A negative cost uses its absolute value, so the sign follows
                    // OpenPL.
                    if (_OpenPL == long.MinValue)
                        OpenPLPercent = "-";
                    else
                        OpenPLPercent = String.Format("{0:F2}%", _OpenPL / Math.Abs(m) * 100);
                }
            }
        }

        public string OpenPLString
        {
            get
            {
                // The long.MinValue sentinel shows "-". Common.Detail_int selects whole-number N0;
                // otherwise N uses the culture's default number of decimals.
                if (_OpenPL == long.MinValue) return "-";
                if (Common.Detail_int)
                    return _OpenPL.ToString("N0");
                return _OpenPL.ToString("N");
            }
            set { }
        }

        /// <summary>
        /// Sort key returning the numeric OpenPL, sentinel included; assignments are ignored.
        /// </summary>
        public decimal Sort_OpenPL
        {
            get { return OpenPL; }
            set { }
        }

        private bool _DTimeValueRound;

        /// <summary>
        /// A real change notifies QtyDTimeValue, the same name DTimeValue and SetDigit raise.
        /// </summary>
        public bool DTimeValueRound
        {
            get { return _DTimeValueRound; }
            set
            {
                if (_DTimeValueRound == value) return;
                _DTimeValueRound = value;
                Notify("QtyDTimeValue");
            }
        }

        /// <summary>
        /// Read-only. The text is written only to the backing field by the Update overloads and
        /// reaches the screen through the notification batch in Update(PositionData).
        /// </summary>
        public string QtyTimeValueString
        {
            get
            {
                return _QtyTimeValueString;
            }
        }

        /// <summary>
        /// Formatted with N on each read, so these four texts follow the culture's decimals rather
        /// than Common.Detail_int.
        /// </summary>
        public string QtyLongTimeValue
        {
            get
            {
                return LongTimeValue.ToString("N");
            }
        }

        public string QtyShortTimeValue
        {
            get
            {
                return ShortTimeValue.ToString("N");
            }
        }

        public string QtyTheta_LongTimeValue
        {
            get
            {
                return Theta_LongTimeValue.ToString("N");
            }
        }

        public string QtyTheta_ShortTimeValue
        {
            get
            {
                return Theta_ShortTimeValue.ToString("N");
            }
        }

        /// <summary>
        /// Quantity-weighted time value; a change notifies QtyDTimeValue rather than its own name.
        /// </summary>
        public decimal DTimeValue
        {
            get
            {
                return _DTimeValue;
            }
            set
            {
                if (_DTimeValue == value) return;
                _DTimeValue = value;
                Notify("QtyDTimeValue");
            }
        }

        /// <summary>
        /// Background brush for the time value cell; only this setter changes it after
        /// initialization.
        /// </summary>
        public SolidColorBrush TimeValueColor
        {
            get
            {
                return _TimeValueColor;
            }
            set
            {
                if (_TimeValueColor == value) return;
                _TimeValueColor = value;
                Notify("TimeValueColor");
            }
        }

        /// <summary>
        /// The constructor resets this to FG_Par, matching its initializer.
        /// </summary>
        public SolidColorBrush FTimeValueColor
        {
            get
            {
                return _FTimeValueColor;
            }
            set
            {
                if (_FTimeValueColor == value) return;
                _FTimeValueColor = value;
                Notify("FTimeValueColor");
            }
        }

        /// <summary>
        /// A change notifies the formatted QtyLongTimeValue text that reads this value.
        /// </summary>
        public decimal LongTimeValue
        {
            get
            {
                return _LongTimeValue;
            }
            set
            {
                if (_LongTimeValue == value) return;
                _LongTimeValue = value;
                Notify("QtyLongTimeValue");
            }
        }

        /// <summary>
        /// A change notifies QtyShortTimeValue so the formatted text is re-read.
        /// </summary>
        public decimal ShortTimeValue
        {
            get
            {
                return _ShortTimeValue;
            }
            set
            {
                if (_ShortTimeValue == value) return;
                _ShortTimeValue = value;
                Notify("QtyShortTimeValue");
            }
        }

        /// <summary>
        /// Theta-based long time value; a change notifies its formatted Qty twin.
        /// </summary>
        public decimal Theta_LongTimeValue
        {
            get
            {
                return _Theta_LongTimeValue;
            }
            set
            {
                if (_Theta_LongTimeValue == value) return;
                _Theta_LongTimeValue = value;
                Notify("QtyTheta_LongTimeValue");
            }
        }

        /// <summary>
        /// Theta-based short time value; a change notifies its formatted Qty twin.
        /// </summary>
        public decimal Theta_ShortTimeValue
        {
            get
            {
                return _Theta_ShortTimeValue;
            }
            set
            {
                if (_Theta_ShortTimeValue == value) return;
                _Theta_ShortTimeValue = value;
                Notify("QtyTheta_ShortTimeValue");
            }
        }

        /// <summary>
        /// Notifies both the text and Sort_OpenPLPercent, whose number is parsed from this text.
        /// </summary>
        public string OpenPLPercent
        {
            get { return _OpenPLPercent; }
            set
            {
                if (_OpenPLPercent == value) return;
                _OpenPLPercent = value;
                Notify("OpenPLPercent");
                Notify("Sort_OpenPLPercent");
            }
        }

        public decimal Sort_OpenPLPercent
        {
            get
            {
                // Sort keys parse the display text after removing "%": "2.50%" gives 2.50, while
                // "-" or null gives 0, so rows without a value sort among the zeros.
                decimal _val = 0;
                decimal.TryParse(OpenPLPercent == null ? "" : OpenPLPercent.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        public string DayPLString
        {
            get
            {
                // Same sentinel and precision rules as OpenPLString, applied to the _DayPL field.
                if (_DayPL == long.MinValue) return "-";
                if (Common.Detail_int)
                    return _DayPL.ToString("N0");
                return _DayPL.ToString("N");
            }
            set { }
        }

        /// <summary>
        /// Percent text with a parsed sort twin; the "-" initializer sorts as 0.
        /// </summary>
        public string DayPLPercent
        {
            get { return _DayPLPercent; }
            set
            {
                if (_DayPLPercent == value) return;
                _DayPLPercent = value;
                Notify("DayPLPercent");
                Notify("Sort_DayPLPercent");
            }
        }

        public decimal Sort_DayPLPercent
        {
            get
            {
                decimal _val = 0;
                decimal.TryParse(DayPLPercent == null ? "" : DayPLPercent.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        /// <summary>
        /// Percent text notified together with Sort_NetPLPercent.
        /// </summary>
        public string NetPLPercent
        {
            get { return _NetPLPercent; }
            set
            {
                if (_NetPLPercent == value) return;
                _NetPLPercent = value;
                Notify("NetPLPercent");
                Notify("Sort_NetPLPercent");
            }
        }

        public decimal Sort_NetPLPercent
        {
            get
            {
                decimal _val = 0;
                decimal.TryParse(NetPLPercent == null ? "" : NetPLPercent.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        private bool _BtnEnable;

        /// <summary>
        /// Plain bindable flag with change notification; nothing in this class reads it.
        /// </summary>
        public bool BtnEnable
        {
            get { return _BtnEnable; }
            set
            {
                if (_BtnEnable == value) return;
                _BtnEnable = value;
                Notify("BtnEnable");
            }
        }

        private string _BrokerID;

        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value) return;
                _BrokerID = value;
                Notify("BrokerID");
            }
        }

        private int _Side;

        /// <summary>
        /// Chooses which quote the Liquidation getter returns: 1 reads Ask, any other value reads
        /// Bid.
        /// </summary>
        public int Side
        {
            get { return _Side; }
            set
            {
                if (_Side == value) return;
                _Side = value;
                Notify("Side");
            }
        }

        private string _SortString;

        /// <summary>
        /// Stores the text without notification, so a binding does not see later changes.
        /// </summary>
        public string SortString
        {
            get { return _SortString; }
            set
            {
                if (_SortString == value) return;
                _SortString = value;
            }
        }

        private string _Symbol;

        /// <summary>
        /// Set at construction through the backing field. It keys the point value cache in
        /// CalcTdProfit and the tick size lookups in the price texts, so a null symbol makes those
        /// lookups fail.
        /// </summary>
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
        }

        private string _SymbolA;

        /// <summary>
        /// Leg symbols consulted by AvgPriceString for symbols containing TC.F2, TC.O2 or TC.FO;
        /// the empty string means no leg there.
        /// </summary>
        public string SymbolA
        {
            get { return _SymbolA; }
            set
            {
                if (_SymbolA == value) return;
                _SymbolA = value;
                Notify("SymbolA");
            }
        }

        private string _SymbolB;

        public string SymbolB
        {
            get { return _SymbolB; }
            set
            {
                if (_SymbolB == value) return;
                _SymbolB = value;
                Notify("SymbolB");
            }
        }

        private string _CurrencyToSystem;

        public string CurrencyToSystem
        {
            get { return _CurrencyToSystem; }
            set
            {
                if (_CurrencyToSystem == value) return;
                _CurrencyToSystem = value;
                Notify("CurrencyToSystem");
            }
        }

        private string _ShowTradingPrice;

        public string ShowTradingPrice
        {
            get { return _ShowTradingPrice; }
            set
            {
                if (_ShowTradingPrice == value) return;
                _ShowTradingPrice = value;
                Notify("ShowTradingPrice");
                Notify("Sort_ShowTradingPrice");
            }
        }

        /// <summary>
        /// Parses the trading price text as is, without removing "%".
        /// </summary>
        public decimal Sort_ShowTradingPrice
        {
            get
            {
                decimal _val;
                _val = 0;
                decimal.TryParse(ShowTradingPrice, out _val);
                return _val;
            }
            set { }
        }

        private string _UpperLimitPrice;

        public string UpperLimitPrice
        {
            get { return _UpperLimitPrice; }
            set
            {
                if (_UpperLimitPrice == value) return;
                _UpperLimitPrice = value;
                Notify("UpperLimitPrice");
                Notify("Sort_UpperLimitPrice");
            }
        }

        public decimal Sort_UpperLimitPrice
        {
            get
            {
                decimal _val;
                _val = 0;
                // Limit price sort keys remove "%" before parsing, so "-" or null sorts as 0.
                decimal.TryParse(UpperLimitPrice == null ? "" : UpperLimitPrice.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        private string _LowerLimitPrice;

        public string LowerLimitPrice
        {
            get { return _LowerLimitPrice; }
            set
            {
                if (_LowerLimitPrice == value) return;
                _LowerLimitPrice = value;
                Notify("LowerLimitPrice");
                Notify("Sort_LowerLimitPrice");
            }
        }

        public decimal Sort_LowerLimitPrice
        {
            get
            {
                decimal _val;
                _val = 0;
                decimal.TryParse(LowerLimitPrice == null ? "" : LowerLimitPrice.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        private string _Change;

        public string Change
        {
            get { return _Change; }
            set
            {
                if (_Change == value) return;
                _Change = value;
                Notify("Change");
                Notify("Sort_Change");
            }
        }

        public decimal Sort_Change
        {
            get
            {
                decimal _val;
                _val = 0;
                // Removes "%" and the ▼/▲ marks before parsing, e.g. "▲12.5" gives 12.5. A ▼ mark
                // does not make the value negative, so the sign comes only from a minus in the
                // text.
                decimal.TryParse(Change == null ? "" : Change.Replace("%", "").Replace("▼", "").Replace("▲", ""), out _val);
                return _val;
            }
            set { }
        }

        private string _ChangePercent;

        public string ChangePercent
        {
            get { return _ChangePercent; }
            set
            {
                if (_ChangePercent == value) return;
                _ChangePercent = value;
                Notify("ChangePercent");
            }
        }

        public string MarketPriceString
        {
            get { return _MarketPriceString; }
            set
            {
                if (_MarketPriceString == value) return;
                _MarketPriceString = value;
                Notify("MarketPriceString");
                // Also notifies Sort_MarketValue, the sort key parsed from this price text.
                Notify("Sort_MarketValue");
            }
        }

        public decimal Sort_MarketValue
        {
            get
            {
                decimal _val;
                _val = 0;
                decimal.TryParse(MarketPriceString == null ? "" : MarketPriceString.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        private string _Bid;

        public string Bid
        {
            get { return _Bid; }
            set
            {
                if (_Bid == value) return;
                _Bid = value;
                Notify("Bid");
                Notify("Sort_Bid");
                // Also notifies Liquidation, because that getter returns Bid or Ask depending on
                // Side.
                Notify("Liquidation");
            }
        }

        /// <summary>
        /// Neutral text brush slot, changed only through this setter.
        /// </summary>
        public SolidColorBrush Par_Color
        {
            get
            {
                return _Par_Color;
            }
            set
            {
                if (_Par_Color == value) return;
                _Par_Color = value;
                Notify("Par_Color");
            }
        }

        public decimal Sort_Bid
        {
            get
            {
                decimal _val;
                _val = 0;
                decimal.TryParse(Bid == null ? "" : Bid.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        private string _Ask;

        public string Ask
        {
            get { return _Ask; }
            set
            {
                if (_Ask == value) return;
                _Ask = value;
                Notify("Ask");
                Notify("Sort_Ask");
                // Ask changes notify Liquidation as well, for sides that read Ask.
                Notify("Liquidation");
            }
        }

        public decimal Sort_Ask
        {
            get
            {
                decimal _val;
                _val = 0;
                decimal.TryParse(Ask == null ? "" : Ask.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        private decimal _TodayProfit;

        public decimal TodayProfit
        {
            get { return _TodayProfit; }
            set
            {
                if (_TodayProfit == value) return;
                _TodayProfit = value;
                // The sign picks FTodayProfitColor. The setter then notifies TodayProfitString and
                // ETheoryString, although ETheoryString's value comes from ETheory.
                if (value > 0)
                {
                    FTodayProfitColor = PositionTrackerView.FG_Up;
                }
                else if (value == 0)
                {
                    FTodayProfitColor = PositionTrackerView.FG_Par;
                }
                else
                {
                    FTodayProfitColor = PositionTrackerView.FG_Down;
                }

                Notify("TodayProfitString");
                Notify("ETheoryString");
            }
        }

        public string TodayProfitString
        {
            get
            {
                // Both decimal.MinValue and long.MinValue count as no value. Values arriving
                // through Update(Position) never reach this branch because MinValue is mapped to 0
                // there, while Update(PositionData) copies whatever the source holds.
                if (TodayProfit == decimal.MinValue || TodayProfit == long.MinValue)
                {
                    return "-";
                }
                return TodayProfit.ToString("N");
            }
        }

        private string _Mid;

        public string Mid
        {
            get { return _Mid; }
            set
            {
                if (_Mid == value) return;
                _Mid = value;
                Notify("Mid");
                Notify("Sort_Mid");
            }
        }

        public SolidColorBrush FTheoryBPLColor
        {
            get { return _FTheoryBPLColor; }
            set
            {
                if (_FTheoryBPLColor == value) return;
                _FTheoryBPLColor = value;
                Notify("FTheoryBPLColor");
            }
        }

        public SolidColorBrush TheoryPLColor
        {
            get
            {
                return _TheoryPLColor;
            }
            set
            {
                if (_TheoryPLColor == value) return;
                _TheoryPLColor = value;
                Notify("TheoryPLColor");
            }
        }

        public SolidColorBrush FTodayProfitColor
        {
            get { return _FTodayProfitColor; }
            set
            {
                if (_FTodayProfitColor == value) return;
                _FTodayProfitColor = value;
                Notify("FTodayProfitColor");
            }
        }

        public SolidColorBrush FTheoyPNLColor
        {
            get { return _FTheoyPNLColor; }
            set
            {
                if (_FTheoyPNLColor == value) return;
                _FTheoyPNLColor = value;
                Notify("FTheoyPNLColor");
            }
        }

        public string Liquidation
        {
            get
            {
                // The closing price depends on direction: Side 1 reads Ask and other sides read
                // Bid. The Bid and Ask setters notify Liquidation, so the cell follows the quotes.
                if (Side == 1) return Ask;
                else return Bid;
            }
            set
            {
                if (_Liquidation == value) return;
                _Liquidation = value;
                Notify("Liquidation");
                Notify("Sort_Liquidation");
            }
        }

        public string RealValue
        {
            get
            {
                // Empty, whitespace or "-" text shows "-". Other text is parsed and reformatted,
                // so unparsable text shows as 0; "1234.5" gives "1,235" with Common.Detail_int and
                // "1,234.50" otherwise in a two-decimal culture.
                if (string.IsNullOrWhiteSpace(_RealValue) || _RealValue == "-") return "-";
                decimal _val;
                decimal.TryParse(_RealValue, out _val);
                if (Common.Detail_int)
                    return _val.ToString("N0");
                return _val.ToString("N");
            }
            set
            {
                if (_RealValue == value) return;
                _RealValue = value;
                Notify("RealValue");
                Notify("Sort_RealValue");
            }
        }

        public decimal Sort_RealValue
        {
            get
            {
                decimal _val;
                _val = 0;
                // Parses the formatted display text; decimal.TryParse accepts its group
                // separators, and "-" gives 0.
                decimal.TryParse(RealValue == null ? "" : RealValue.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        public string UsedMargin
        {
            get
            {
                // Same empty, "-" and Detail_int rules as RealValue, applied to the margin text
                // copied from the source.
                if (string.IsNullOrWhiteSpace(_UsedMargin) || _UsedMargin == "-") return "-";
                decimal _val;
                decimal.TryParse(_UsedMargin, out _val);
                if (Common.Detail_int)
                    return _val.ToString("N0");
                return _val.ToString("N");
            }
            set
            {
                if (_UsedMargin == value) return;
                _UsedMargin = value;
                Notify("UsedMargin");
                Notify("Sort_UsedMargin");
            }
        }

        public decimal Sort_UsedMargin
        {
            get
            {
                decimal _val;
                _val = 0;
                // Parses the display text, so with Common.Detail_int the sort key is already
                // rounded to whole units.
                decimal.TryParse(UsedMargin == null ? "" : UsedMargin.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        public string FrozenMargin
        {
            get
            {
                // Same display rules as UsedMargin, applied to the frozen margin text.
                if (string.IsNullOrWhiteSpace(_FrozenMargin) || _FrozenMargin == "-") return "-";
                decimal _val;
                decimal.TryParse(_FrozenMargin, out _val);
                if (Common.Detail_int)
                    return _val.ToString("N0");
                return _val.ToString("N");
            }
            set
            {
                if (_FrozenMargin == value) return;
                _FrozenMargin = value;
                Notify("FrozenMargin");
                Notify("Sort_FrozenMargin");
            }
        }

        public decimal Sort_FrozenMargin
        {
            get
            {
                decimal _val;
                _val = 0;
                decimal.TryParse(FrozenMargin == null ? "" : FrozenMargin.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        public string FutureChange
        {
            get { return _FutureChange; }
            set
            {
                if (_FutureChange == value) return;
                _FutureChange = value;
                Notify("FutureChange");
                // Notifies the text and its sort key, which strips arrows and "%" before parsing.
                Notify("Sort_FutureChange");
            }
        }

        /// <summary>
        /// Plain auto-properties; assignments raise no notification.
        /// </summary>
        public string RHotUnderlying { get; set; }

        public string HotUnderlying { get; set; }

        public decimal Sort_FutureChange
        {
            get
            {
                decimal _val;
                _val = 0;
                // Same stripping as Sort_Change: a ▼ mark alone does not make the number negative.
                decimal.TryParse(FutureChange == null ? "" : FutureChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out _val);
                return _val;
            }
            set { }
        }

        public string FutureChangePercent
        {
            get { return _FutureChangePercent; }
            set
            {
                if (_FutureChangePercent == value) return;
                _FutureChangePercent = value;
                Notify("FutureChangePercent");
                Notify("Sort_FutureChangePercent");
            }
        }

        public decimal Sort_FutureChangePercent
        {
            get
            {
                decimal _val;
                _val = 0;
                // Removes "%" before parsing, so "1.25%" sorts as 1.25.
                decimal.TryParse(FutureChangePercent == null ? "" : FutureChangePercent.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        private string _ReferencePrice;

        public string ReferencePrice
        {
            get { return _ReferencePrice; }
            set
            {
                if (_ReferencePrice == value) return;
                _ReferencePrice = value;
                Notify("ReferencePrice");
                Notify("Sort_ReferencePrice");
            }
        }

        public decimal Sort_ReferencePrice
        {
            get
            {
                decimal _val;
                _val = 0;
                // Reference price text parsed for sorting; unparsable text sorts as 0.
                decimal.TryParse(ReferencePrice == null ? "" : ReferencePrice.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        private string _PrevSettlementPrice;

        public string PrevSettlementPrice
        {
            get { return _PrevSettlementPrice; }
            set
            {
                if (_PrevSettlementPrice == value) return;
                // Both Update overloads differ here: only Update(Position) fills this through the
                // backing field, without notification.
                _PrevSettlementPrice = value;
                Notify("PrevSettlementPrice");
                Notify("Sort_PrevSettlementPrice");
            }
        }

        public decimal Sort_PrevSettlementPrice
        {
            get
            {
                decimal _val;
                _val = 0;
                decimal.TryParse(PrevSettlementPrice == null ? "" : PrevSettlementPrice.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        private string _SettlementPrice;

        public string SettlementPrice
        {
            get { return _SettlementPrice; }
            set
            {
                if (_SettlementPrice == value) return;
                // Like PrevSettlementPrice, Update(Position) writes this through the backing
                // field, so this setter's notifications fire only on direct assignment.
                _SettlementPrice = value;
                Notify("SettlementPrice");
                Notify("Sort_SettlementPrice");
            }
        }

        public decimal Sort_SettlementPrice
        {
            get
            {
                decimal _val;
                _val = 0;
                decimal.TryParse(SettlementPrice == null ? "" : SettlementPrice.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        private string _SettlementPriceChange;

        public string SettlementPriceChange
        {
            get { return _SettlementPriceChange; }
            set
            {
                if (_SettlementPriceChange == value) return;
                _SettlementPriceChange = value;
                Notify("SettlementPriceChange");
                Notify("Sort_SettlementPriceChange");
            }
        }

        public decimal Sort_SettlementPriceChange
        {
            get
            {
                decimal _val;
                _val = 0;
                // Removes ▼/▲ marks and "%" before parsing; the marks do not change the sign.
                decimal.TryParse(SettlementPriceChange == null ? "" : SettlementPriceChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out _val);
                return _val;
            }
            set { }
        }

        private string _SettlementPriceChangePercent;

        public string SettlementPriceChangePercent
        {
            get { return _SettlementPriceChangePercent; }
            set
            {
                if (_SettlementPriceChangePercent == value) return;
                _SettlementPriceChangePercent = value;
                Notify("SettlementPriceChangePercent");
                Notify("Sort_SettlementPriceChangePercent");
            }
        }

        public decimal Sort_SettlementPriceChangePercent
        {
            get
            {
                decimal _val;
                _val = 0;
                // Percent text parsed without "%" for sorting.
                decimal.TryParse(SettlementPriceChangePercent == null ? "" : SettlementPriceChangePercent.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        private int _ColorNetPL;

        /// <summary>
        /// Integer color codes from here down are plain values for the view; each setter notifies
        /// only its own name.
        /// </summary>
        public int ColorNetPL
        {
            get { return _ColorNetPL; }
            set
            {
                if (_ColorNetPL == value) return;
                _ColorNetPL = value;
                Notify("ColorNetPL");
            }
        }

        private int _ColorPositionCost;

        public int ColorPositionCost
        {
            get { return _ColorPositionCost; }
            set
            {
                if (_ColorPositionCost == value) return;
                _ColorPositionCost = value;
                Notify("ColorPositionCost");
            }
        }

        private int _ColorOpenCost;

        public int ColorOpenCost
        {
            get { return _ColorOpenCost; }
            set
            {
                if (_ColorOpenCost == value) return;
                _ColorOpenCost = value;
                Notify("ColorOpenCost");
            }
        }

        private int _ColorSide;

        public int ColorSide
        {
            get { return _ColorSide; }
            set
            {
                if (_ColorSide == value) return;
                _ColorSide = value;
                Notify("ColorSide");
            }
        }

        private int _ColorQty;

        public int ColorQty
        {
            get { return _ColorQty; }
            set
            {
                if (_ColorQty == value) return;
                _ColorQty = value;
                Notify("ColorQty");
            }
        }

        private int _ColorTheory;

        public int ColorTheory
        {
            get { return _ColorTheory; }
            set
            {
                if (_ColorTheory == value) return;
                _ColorTheory = value;
                Notify("ColorTheory");
            }
        }

        private int _ColorMid;

        public int ColorMid
        {
            get { return _ColorMid; }
            set
            {
                if (_ColorMid == value) return;
                _ColorMid = value;
                Notify("ColorMid");
            }
        }

        private int _ColorBid;

        public int ColorBid
        {
            get { return _ColorBid; }
            set
            {
                if (_ColorBid == value) return;
                _ColorBid = value;
                // Also notifies ColorLiquidation, since the liquidation cell shows Bid or Ask
                // depending on Side.
                Notify("ColorBid");
                Notify("ColorLiquidation");
            }
        }

        private int _ColorAsk;

        public int ColorAsk
        {
            get { return _ColorAsk; }
            set
            {
                if (_ColorAsk == value) return;
                _ColorAsk = value;
                // Ask color changes notify ColorLiquidation too.
                Notify("ColorAsk");
                Notify("ColorLiquidation");
            }
        }

        private int _ColorOTE;

        public int ColorOTE
        {
            get { return _ColorOTE; }
            set
            {
                if (_ColorOTE == value) return;
                _ColorOTE = value;
                Notify("ColorOTE");
            }
        }

        private bool _IsAnalysis;

        private bool _IsFilter;

        public bool IsFilter
        {
            get { return _IsFilter; }
            set
            {
                // Each real change notifies IsFilter and then sends a Trade message named
                // OrderManager_FilterPositionSymbol with this row as the sender.
                if (_IsFilter == value) return;
                _IsFilter = value;
                Notify("IsFilter");
                //篩選指定的Symbol in OM畫面指標計算
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Trade, null, "OrderManager_FilterPositionSymbol");
            }
        }

        private string _CallPut;

        public string CallPut
        {
            get { return _CallPut; }
            set
            {
                // Set at construction from the source; the constructor's "C"/"P" test on the same
                // value chose PosSymbolType.
                if (_CallPut == value) return;
                _CallPut = value;
                Notify("CallPut");
            }
        }

        private string _IV;

        public string IV
        {
            get { return _IV; }
            set
            {
                if (_IV == value) return;
                _IV = value;
                Notify("IV");
                Notify("Sort_IV");
            }
        }

        public decimal Sort_IV
        {
            get
            {
                decimal _val;
                _val = 0;
                // Removes "%" before parsing, so "18.5%" sorts as 18.5 and "-" sorts as 0.
                decimal.TryParse(IV == null ? "" : IV.Replace("%", ""), out _val);
                return _val;
            }
            set { }
        }

        public decimal Sort_Delta
        {
            get
            {
                // The Greek sort keys return the per-unit fields _Delta to _Rho, not the
                // quantity-weighted D values shown in the Qty columns.
                return _Delta;
            }
            set { }
        }

        public decimal Sort_Gamma
        {
            get
            {
                return _Gamma;
            }
            set { }
        }

        public decimal Sort_Theta
        {
            get
            {
                return _Theta;
            }
            set { }
        }

        public decimal Sort_Vega
        {
            get
            {
                return _Vega;
            }
            set { }
        }

        public decimal Sort_Rho
        {
            get
            {
                return _Rho;
            }
            set { }
        }

        #region ====================GREEKS 數量===========================

        /// <summary>
        /// Quantity-weighted delta; a change notifies QtyDDelta so the formatted cell refreshes.
        /// </summary>
        public decimal DDelta
        {
            get
            {
                return _DDelta;
            }
            set
            {
                if (_DDelta == value) return;
                _DDelta = value;
                Notify("QtyDDelta");
            }
        }

        /// <summary>
        /// Background and text brushes for the delta cell; only their setters change them after
        /// initialization.
        /// </summary>
        public SolidColorBrush DDeltaColor
        {
            get
            {
                return _DDeltaColor;
            }
            set
            {
                if (_DDeltaColor == value) return;
                _DDeltaColor = value;
                Notify("DDeltaColor");
            }
        }

        public SolidColorBrush FDDeltaColor
        {
            get
            {
                return _FDDeltaColor;
            }
            set
            {
                if (_FDDeltaColor == value) return;
                _FDDeltaColor = value;
                Notify("FDDeltaColor");
            }
        }

        private decimal _DDelta;

        private bool _DDeltaRound;

        /// <summary>
        /// A real change notifies QtyDDelta so the cell is re-read.
        /// </summary>
        public bool DDeltaRound
        {
            get
            {
                return _DDeltaRound;
            }
            set
            {
                if (_DDeltaRound == value) return;
                _DDeltaRound = value;
                Notify("QtyDDelta");
            }
        }

        private SolidColorBrush _DDeltaColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FDDeltaColor = PositionTrackerView.FG_Par;

        public string QtyDDelta
        {
            get
            {
                // Shows "-" when the per-unit _Delta is 0, even if _DDelta is not. With
                // Common.Detail_int the value rounds half away from zero, so 2.5 shows "3" and
                // -2.5 shows "-3"; otherwise two decimals, e.g. 1.456 shows "1.46".
                if (Convert.ToDecimal(_Delta) == 0) return "-";
                if (Common.Detail_int)
                    return Math.Round(_DDelta, MidpointRounding.AwayFromZero).ToString("N0");
                return _DDelta.ToString("N2");
            }
        }

        public SolidColorBrush DGammaColor
        {
            get
            {
                return _DGammaColor;
            }
            set
            {
                if (_DGammaColor == value) return;
                _DGammaColor = value;
                Notify("DGammaColor");
            }
        }

        public SolidColorBrush FDGammaColor
        {
            get
            {
                return _FDGammaColor;
            }
            set
            {
                if (_FDGammaColor == value) return;
                _FDGammaColor = value;
                Notify("FDGammaColor");
            }
        }

        private SolidColorBrush _DGammaColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FDGammaColor = PositionTrackerView.FG_Par;

        /// <summary>
        /// Quantity-weighted gamma; a change notifies QtyDGamma.
        /// </summary>
        public decimal DGamma
        {
            get
            {
                return _DGamma;
            }
            set
            {
                if (_DGamma == value) return;
                _DGamma = value;
                Notify("QtyDGamma");
            }
        }

        private bool _DGammaRound;

        /// <summary>
        /// A real change notifies QtyDGamma, like DDeltaRound does for delta.
        /// </summary>
        public bool DGammaRound
        {
            get { return _DGammaRound; }
            set
            {
                if (_DGammaRound == value) return;
                _DGammaRound = value;
                Notify("QtyDGamma");
            }
        }

        public SolidColorBrush PositionDeltaColor
        {
            get
            {
                return _PositionDeltaColor;
            }
            set
            {
                if (_PositionDeltaColor == value) return;
                _PositionDeltaColor = value;
                Notify("PositionDeltaColor");
            }
        }

        public SolidColorBrush FPositionDeltaColor
        {
            get
            {
                return _FPositionDeltaColor;
            }
            set
            {
                if (_FPositionDeltaColor == value) return;
                _FPositionDeltaColor = value;
                Notify("FPositionDeltaColor");
            }
        }

        private SolidColorBrush _PositionDeltaColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FPositionDeltaColor = PositionTrackerView.FG_Par;

        private bool _PositionDeltaRound;

        public bool PositionDeltaRound
        {
            get
            {
                return _PositionDeltaRound;
            }
            set
            {
                // A real change notifies "PositionDelta".
                if (_PositionDeltaRound == value) return;
                _PositionDeltaRound = value;
                Notify("PositionDelta");
            }
        }

        /// <summary>
        /// These have private setters, so only code in this class, namely the Update overloads,
        /// writes them.
        /// </summary>
        public string PositionDeltaString { get; private set; }

        public int SumLongQty { get; private set; }
        public int SumShortQty { get; private set; }
        public int TdOpenQty { get; private set; }

        public decimal QtyPositionDelta
        {
            get
            {
                decimal _val;
                _val = 0;
                // Numeric form parsed from PositionDeltaString; unparsable or null text gives 0.
                decimal.TryParse(PositionDeltaString, out _val);
                return _val;
            }
            set { }
        }

        public SolidColorBrush DVegaColor
        {
            get
            {
                return _DVegaColor;
            }
            set
            {
                if (_DVegaColor == value) return;
                _DVegaColor = value;
                Notify("DVegaColor");
            }
        }

        public SolidColorBrush FDVegaColor
        {
            get
            {
                return _FDVegaColor;
            }
            set
            {
                if (_FDVegaColor == value) return;
                _FDVegaColor = value;
                Notify("FDVegaColor");
            }
        }

        private SolidColorBrush _DVegaColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FDVegaColor = PositionTrackerView.FG_Par;

        /// <summary>
        /// Quantity-weighted vega; a change notifies QtyDVega.
        /// </summary>
        public decimal DVega
        {
            get
            {
                return _DVega;
            }
            set
            {
                if (_DVega == value) return;
                _DVega = value;
                Notify("QtyDVega");
            }
        }

        private bool _DVegaRound;

        public bool DVegaRound
        {
            get { return _DVegaRound; }
            set
            {
                // Unlike DDeltaRound and DGammaRound, a change here raises no notification.
                if (_DVegaRound == value) return;
                _DVegaRound = value;
            }
        }

        public SolidColorBrush DThetaColor
        {
            get
            {
                return _DThetaColor;
            }
            set
            {
                if (_DThetaColor == value) return;
                _DThetaColor = value;
                Notify("DThetaColor");
            }
        }

        public SolidColorBrush FDThetaColor
        {
            get
            {
                return _FDThetaColor;
            }
            set
            {
                if (_FDThetaColor == value) return;
                _FDThetaColor = value;
                Notify("FDThetaColor");
            }
        }

        private SolidColorBrush _DThetaColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FDThetaColor = PositionTrackerView.FG_Par;

        /// <summary>
        /// Quantity-weighted theta; a change notifies QtyDTheta.
        /// </summary>
        public decimal DTheta
        {
            get
            {
                return _DTheta;
            }
            set
            {
                if (_DTheta == value) return;
                _DTheta = value;
                Notify("QtyDTheta");
            }
        }

        private bool _DThetaRound;

        public bool DThetaRound
        {
            get { return _DThetaRound; }
            set
            {
                // Like DVegaRound, stores the flag without notifying.
                if (_DThetaRound == value) return;
                _DThetaRound = value;
            }
        }

        public decimal DRho
        {
            get
            {
                return _DRho;
            }
            set
            {
                if (_DRho == value) return;
                _DRho = value;

                // A change notifies both QtyRho and QtyDRho.
                Notify("QtyRho");

                Notify("QtyDRho");
            }
        }

        #endregion ====================GREEKS 數量===========================

        private int _BidVolume;

        /// <summary>
        /// Quote volumes with change notification only; nothing else in the row derives from them.
        /// </summary>
        public int BidVolume
        {
            get
            {
                return _BidVolume;

            }
            set
            {
                if (_BidVolume == value) return;
                _BidVolume = value;
                Notify("BidVolume");
            }
        }

        private int _AskVolume;

        public int AskVolume
        {
            get
            {
                return _AskVolume;
            }
            set
            {
                if (_AskVolume == value) return;
                _AskVolume = value;
                Notify("AskVolume");
            }
        }

        private string _Month;

        /// <summary>
        /// Set at construction from the source's Month through the backing field.
        /// </summary>
        public string Month
        {
            get { return _Month; }
            set
            {
                if (_Month == value) return;
                _Month = value;
                Notify("Month");
            }
        }

        private string _PLMark;

        public string PLMark
        {
            get { return _PLMark; }
            set
            {
                if (_PLMark == value) return;
                _PLMark = value;
                Notify("PLMark");
            }
        }

        private int _PLTrading;

        public int PLTrading
        {
            get { return _PLTrading; }
            set
            {
                if (_PLTrading == value) return;
                _PLTrading = value;
                Notify("PLTrading");
            }
        }

        private string _MarksChg;

        public string MarksChg
        {
            get { return _MarksChg; }
            set
            {
                if (_MarksChg == value) return;
                _MarksChg = value;
                Notify("MarksChg");
            }
        }

        private string _MarksMargin;

        public string MarksMargin
        {
            get
            {
                // Same empty, "-" and Detail_int display rules as the other margin amounts;
                // SetDigit re-notifies it.
                if (string.IsNullOrWhiteSpace(_MarksMargin) || _MarksMargin == "-") return "-";
                decimal _val;
                decimal.TryParse(_MarksMargin, out _val);
                if (Common.Detail_int)
                    return _val.ToString("N0");
                return _val.ToString("N");
            }
            set
            {
                if (_MarksMargin == value) return;
                _MarksMargin = value;
                Notify("MarksMargin");
            }
        }

        private string _IVChg;

        public string IVChg
        {
            get { return _IVChg; }
            set
            {
                if (_IVChg == value) return;
                _IVChg = value;
                Notify("IVChg");
            }
        }

        private string _SL;

        public string SL
        {
            get { return _SL; }
            set
            {
                if (_SL == value) return;
                _SL = value;
                Notify("SL");
            }
        }

        private string _TP;

        public string TP
        {
            get { return _TP; }
            set
            {
                if (_TP == value) return;
                _TP = value;
                Notify("TP");
            }
        }

        private string _CurrencyToClient;

        public string CurrencyToClient
        {
            get { return _CurrencyToClient; }
            set
            {
                if (_CurrencyToClient == value) return;
                _CurrencyToClient = value;
                Notify("CurrencyToClient");
            }
        }

        private int _ColorDelta;

        /// <summary>
        /// 1:Red 2:Green 3:Gray
        /// </summary>
        public int ColorDelta
        {
            get { return _ColorDelta; }
            set
            {
                if (_ColorDelta == value) return;
                _ColorDelta = value;
                Notify("ColorDelta");
            }
        }

        private int _ColorGamma;

        public int ColorGamma
        {
            get { return _ColorGamma; }
            set
            {
                if (_ColorGamma == value) return;
                _ColorGamma = value;
                Notify("ColorGamma");
            }
        }

        private int _ColorTheta;

        public int ColorTheta
        {
            get { return _ColorTheta; }
            set
            {
                if (_ColorTheta == value) return;
                _ColorTheta = value;
                Notify("ColorTheta");
            }
        }

        private int _ColorVega;

        public int ColorVega
        {
            get { return _ColorVega; }
            set
            {
                if (_ColorVega == value) return;
                _ColorVega = value;
                Notify("ColorVega");
            }
        }

        private int _ColorRho;

        public int ColorRho
        {
            get { return _ColorRho; }
            set
            {
                if (_ColorRho == value) return;
                _ColorRho = value;
                Notify("ColorRho");
            }
        }

        private int _ColorTrade;

        public int ColorTrade
        {
            get { return _ColorTrade; }
            set
            {
                if (_ColorTrade == value) return;
                _ColorTrade = value;
                Notify("ColorTrade");
            }
        }

        private int _ColorUpper;

        public int ColorUpper
        {
            get { return _ColorUpper; }
            set
            {
                if (_ColorUpper == value) return;
                _ColorUpper = value;
                Notify("ColorUpper");
            }
        }

        private int _ColorLower;

        public int ColorLower
        {
            get { return _ColorLower; }
            set
            {
                if (_ColorLower == value) return;
                _ColorLower = value;
                Notify("ColorLower");
            }
        }

        private int _ColorChange;

        public int ColorChange
        {
            get { return _ColorChange; }
            set
            {
                if (_ColorChange == value) return;
                _ColorChange = value;
                Notify("ColorChange");
            }
        }

        private int _ColorValue;

        public int ColorValue
        {
            get { return _ColorValue; }
            set
            {
                if (_ColorValue == value) return;
                _ColorValue = value;
                Notify("ColorValue");
            }
        }

        private int _ColorDayPL;

        public int ColorDayPL
        {
            get { return _ColorDayPL; }
            set
            {
                if (_ColorDayPL == value) return;
                _ColorDayPL = value;
                Notify("ColorDayPL");
            }
        }

        private int _ColorOpenPL;

        public int ColorOpenPL
        {
            get { return _ColorOpenPL; }
            set
            {
                if (_ColorOpenPL == value) return;
                _ColorOpenPL = value;
                Notify("ColorOpenPL");
            }
        }

        public bool IsDetail
        {
            get { return _IsDetail; }
            set
            {
                if (_IsDetail == value) return;
                _IsDetail = value;
                Notify("IsDetail");
            }
        }

        private string _StrategyNo;

        public string StrategyNo
        {
            get { return _StrategyNo; }
            set
            {
                if (_StrategyNo == value) return;
                _StrategyNo = value;
                Notify("StrategyNo");
            }
        }

        private string _Strategy;

        public string Strategy
        {
            get { return _Strategy; }
            set
            {
                if (_Strategy == value) return;
                _Strategy = value;
                Notify("Strategy");
            }
        }

        private int _GroupQty;

        /// <summary>
        /// Grouping fields with change notification; nothing in this class derives values from
        /// them.
        /// </summary>
        public int GroupQty
        {
            get { return _GroupQty; }
            set
            {
                if (_GroupQty == value) return;
                _GroupQty = value;
                Notify("GroupQty");
            }
        }

        private string _UID;

        public string UID
        {
            get { return _UID; }
            set
            {
                if (_UID == value) return;
                _UID = value;
                Notify("UID");
            }
        }

        private string _GroupPrice;

        public string GroupPrice
        {
            get { return _GroupPrice; }
            set
            {
                if (_GroupPrice == value) return;
                _GroupPrice = value;
                Notify("GroupPrice");
            }
        }

        private Visibility _ExpanderVisibility;

        /// <summary>
        /// Visibility values default to Visible, the enum's zero value, until assigned.
        /// </summary>
        public Visibility ExpanderVisibility
        {
            get { return _ExpanderVisibility; }
            set
            {
                if (_ExpanderVisibility == value) return;
                _ExpanderVisibility = value;
                Notify("ExpanderVisibility");
            }
        }

        private Visibility _ExerciseVisibility1;

        public Visibility ExerciseVisibility1
        {
            get { return _ExerciseVisibility1; }
            set
            {
                if (_ExerciseVisibility1 == value) return;
                _ExerciseVisibility1 = value;
                Notify("ExerciseVisibility1");
            }
        }

        private Visibility _ExerciseVisibility2;

        public Visibility ExerciseVisibility2
        {
            get { return _ExerciseVisibility2; }
            set
            {
                if (_ExerciseVisibility2 == value) return;
                _ExerciseVisibility2 = value;
                Notify("ExerciseVisibility2");
            }
        }

        private Visibility _ExerciseVisibility3;

        public Visibility ExerciseVisibility3
        {
            get { return _ExerciseVisibility3; }
            set
            {
                if (_ExerciseVisibility3 == value) return;
                _ExerciseVisibility3 = value;
                Notify("ExerciseVisibility3");
            }
        }

        private Visibility _ExerciseVisibility4;

        public Visibility ExerciseVisibility4
        {
            get { return _ExerciseVisibility4; }
            set
            {
                if (_ExerciseVisibility4 == value) return;
                _ExerciseVisibility4 = value;
                Notify("ExerciseVisibility4");
            }
        }

        private Visibility _TimeCloseVisibility;

        public Visibility TimeCloseVisibility
        {
            get { return _TimeCloseVisibility; }
            set
            {
                if (_TimeCloseVisibility == value) return;
                _TimeCloseVisibility = value;
                Notify("TimeCloseVisibility");
            }
        }

        private string _SecurityName;

        public string SecurityName
        {
            get { return _SecurityName; }
            set
            {
                if (_SecurityName == value) return;
                _SecurityName = value;
                Notify("SecurityName");
            }
        }

        private int _LeftDay;

        /// <summary>
        /// Days left, notified on change; no code here computes it.
        /// </summary>
        public int LeftDay
        {
            get { return _LeftDay; }
            set
            {
                if (_LeftDay == value) return;
                _LeftDay = value;
                Notify("LeftDay");
            }
        }

        private int _FrozenAmount;

        private int _AvailableAmount;

        private int _LongFrozen;

        public int LongFrozen
        {
            get { return _LongFrozen; }
            set
            {
                if (_LongFrozen == value) return;
                _LongFrozen = value;
                Notify("LongFrozen");
            }
        }

        private int _ShortFrozen;

        public int ShortFrozen
        {
            get { return _ShortFrozen; }
            set
            {
                if (_ShortFrozen == value) return;
                _ShortFrozen = value;
                Notify("ShortFrozen");
            }
        }

        private decimal _LongFrozenAmount;

        public decimal LongFrozenAmount
        {
            get { return _LongFrozenAmount; }
            set
            {
                if (_LongFrozenAmount == value) return;
                _LongFrozenAmount = value;
                Notify("LongFrozenAmount");
                // Notifies the name LongFrozenAmountStriing, spelled exactly like the getter below
                // and the entry in SetDigit. Renaming one of the three without the others stops
                // the cell from refreshing.
                Notify("LongFrozenAmountStriing");
            }
        }

        private decimal _ShortFrozenAmount;

        public decimal ShortFrozenAmount
        {
            get { return _ShortFrozenAmount; }
            set
            {
                if (_ShortFrozenAmount == value) return;
                _ShortFrozenAmount = value;
                Notify("ShortFrozenAmount");
                // Notifies the amount and its ShortFrozenAmountString text.
                Notify("ShortFrozenAmountString");
            }
        }

        public string LongFrozenAmountStriing
        {
            get
            {
                // decimal.MinValue shows "-". The field's default 0 shows as a formatted zero, as
                // N0 or N according to Common.Detail_int.
                if (LongFrozenAmount == decimal.MinValue) return "-";
                if (Common.Detail_int)
                    return LongFrozenAmount.ToString("N0");
                return LongFrozenAmount.ToString("N");
            }
        }

        public string ShortFrozenAmountString
        {
            get
            {
                // Same sentinel and precision rules as LongFrozenAmountStriing.
                if (ShortFrozenAmount == decimal.MinValue) return "-";
                if (Common.Detail_int)
                    return ShortFrozenAmount.ToString("N0");
                return ShortFrozenAmount.ToString("N");
            }
        }

        private int _OpenVolume;

        public int OpenVolume
        {
            get { return _OpenVolume; }
            set
            {
                if (_OpenVolume == value) return;
                _OpenVolume = value;
                Notify("OpenVolume");
            }
        }

        private int _CloseVolume;

        public int CloseVolume
        {
            get { return _CloseVolume; }
            set
            {
                if (_CloseVolume == value) return;
                _CloseVolume = value;
                Notify("CloseVolume");
            }
        }

        private string _OpenAmount;

        public string OpenAmount
        {
            get
            {
                // Same display rules as RealValue: empty or "-" shows "-", and other text is
                // parsed and reformatted.
                if (string.IsNullOrWhiteSpace(_OpenAmount) || _OpenAmount == "-") return "-";
                decimal _val;
                decimal.TryParse(_OpenAmount, out _val);
                if (Common.Detail_int)
                    return _val.ToString("N0");
                return _val.ToString("N");
            }
            set
            {
                if (_OpenAmount == value) return;
                _OpenAmount = value;
                Notify("OpenAmount");
            }
        }

        private string _CloseAmount;

        public string CloseAmount
        {
            get
            {
                // Same display rules as OpenAmount, applied to the close amount text.
                if (string.IsNullOrWhiteSpace(_CloseAmount) || _CloseAmount == "-") return "-";
                decimal _val;
                decimal.TryParse(_CloseAmount, out _val);
                if (Common.Detail_int)
                    return _val.ToString("N0");
                return _val.ToString("N");
            }
            set
            {
                if (_CloseAmount == value) return;
                _CloseAmount = value;
                Notify("CloseAmount");
            }
        }

        private string _OpenCost;

        public string OpenCost
        {
            get
            {
                // Besides display, this formatted text feeds OpenPL's percentage, which parses it
                // back to a number. A change here does not recompute OpenPLPercent; that happens
                // only when OpenPL changes.
                if (string.IsNullOrWhiteSpace(_OpenCost) || _OpenCost == "-") return "-";
                decimal _val;
                decimal.TryParse(_OpenCost, out _val);
                if (Common.Detail_int)
                    return _val.ToString("N0");
                return _val.ToString("N");
            }
            set
            {
                if (_OpenCost == value) return;
                _OpenCost = value;
                Notify("OpenCost");
            }
        }

        public decimal Sort_OpenAmount
        {
            get
            {
                decimal _val;
                _val = 0;
                // Parses the display text, so with Common.Detail_int the fraction is already
                // rounded away, e.g. "1234.6" shows "1,235" and sorts as 1235.
                decimal.TryParse(OpenAmount, out _val);
                return _val;
            }
            set { }
        }

        public decimal Sort_CloseAmount
        {
            get
            {
                decimal _val;
                _val = 0;
                // Parses the display text, so the Detail_int rounding also applies to this sort
                // key.
                decimal.TryParse(CloseAmount, out _val);
                return _val;
            }
            set { }
        }

        public decimal Sort_OpenCost
        {
            get
            {
                decimal _val;
                _val = 0;
                // Parses the raw stored text, not the display, so this sort key keeps full
                // precision.
                decimal.TryParse(_OpenCost, out _val);
                return _val;
            }
            set { }
        }

        private string _CloseProfitByDateString;

        public string CloseProfitByDate
        {
            get
            {
                // Unlike the other amount getters, this returns the stored text unformatted; only
                // empty text or "-" becomes "-".
                if (string.IsNullOrWhiteSpace(_CloseProfitByDateString) || _CloseProfitByDateString == "-") return "-";
                return _CloseProfitByDateString;
            }
            set
            {
                if (_CloseProfitByDateString == value) return;
                _CloseProfitByDateString = value;
                Notify("CloseProfitByDate");
            }
        }

        private string _CloseProfitByTrade;

        public string CloseProfitByTrade
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_CloseProfitByTrade) || _CloseProfitByTrade == "-") return "-";
                decimal _val;
                decimal.TryParse(_CloseProfitByTrade, out _val);
                // Text that parses to decimal.MinValue shows as 0, matching how Update(Position)
                // treats that sentinel for today's profit.
                if (_val == decimal.MinValue)
                {
                    _val = 0;
                }
                if (Common.Detail_int)
                    return _val.ToString("N0");
                return _val.ToString("N");
            }
            set
            {
                if (_CloseProfitByTrade == value) return;
                _CloseProfitByTrade = value;
                Notify("CloseProfitByTrade");
            }
        }

        public decimal Sort_CloseProfitByTrade
        {
            get
            {
                decimal _val;
                _val = 0;
                // Parses the raw stored text, so the sort key keeps full precision.
                decimal.TryParse(_CloseProfitByTrade, out _val);
                return _val;
            }
            set { }
        }

        private string _PreMargin;

        public string PreMargin
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_PreMargin) || _PreMargin == "-") return "-";
                // Formats through Sort_PreMargin, which parses the raw stored text, so the display
                // and the sort key agree on the number, e.g. "52000.456" gives "52,000" or
                // "52,000.46".
                if (Common.Detail_int)
                    return Sort_PreMargin.ToString("N0");
                return Sort_PreMargin.ToString("N");
            }
            set
            {
                if (_PreMargin == value) return;
                _PreMargin = value;
                Notify("PreMargin");
            }
        }

        public decimal Sort_PreMargin
        {
            get
            {
                decimal _val;
                _val = 0;
                decimal.TryParse(_PreMargin, out _val);
                return _val;
            }
            set { }
        }

        private string _FrozenCash;

        public string FrozenCash
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_FrozenCash) || _FrozenCash == "-") return "-";
                // Formats the parsed raw text the same way as PreMargin.
                if (Common.Detail_int)
                    return Sort_FrozenCash.ToString("N0");
                return Sort_FrozenCash.ToString("N");
            }
            set
            {
                if (_FrozenCash == value) return;
                _FrozenCash = value;
                Notify("FrozenCash");
            }
        }

        public decimal Sort_FrozenCash
        {
            get
            {
                decimal _val;
                _val = 0;
                decimal.TryParse(_FrozenCash, out _val);
                return _val;
            }
            set { }
        }

        private string _CashIn;

        public string CashIn
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_CashIn) || _CashIn == "-") return "-";
                // Same parse-then-format path as PreMargin and FrozenCash.
                if (Common.Detail_int)
                    return Sort_CashIn.ToString("N0");
                return Sort_CashIn.ToString("N");
            }
            set
            {
                if (_CashIn == value) return;
                _CashIn = value;
                Notify("CashIn");
            }
        }

        public decimal Sort_CashIn
        {
            get
            {
                decimal _val;
                _val = 0;
                decimal.TryParse(_CashIn, out _val);
                return _val;
            }
            set { }
        }

        private int _StrikeFrozen;

        public int StrikeFrozen
        {
            get { return _StrikeFrozen; }
            set
            {
                if (_StrikeFrozen == value) return;
                _StrikeFrozen = value;
                Notify("StrikeFrozen");
            }
        }

        private string _StrikeFrozenAmount;

        public string StrikeFrozenAmount
        {
            get
            {
                // Same display rules as the other amount texts; SetDigit re-notifies it.
                if (string.IsNullOrWhiteSpace(_StrikeFrozenAmount) || _StrikeFrozenAmount == "-") return "-";
                decimal _val;
                decimal.TryParse(_StrikeFrozenAmount, out _val);
                if (Common.Detail_int)
                    return _val.ToString("N0");
                return _val.ToString("N");
            }
            set
            {
                if (_StrikeFrozenAmount == value) return;
                _StrikeFrozenAmount = value;
                Notify("StrikeFrozenAmount");
            }
        }

        public decimal Sort_StrikeFrozenAmount
        {
            get
            {
                decimal _val;
                _val = 0;
                // Parses the display text, so Detail_int rounding carries into the sort key.
                decimal.TryParse(StrikeFrozenAmount, out _val);
                return _val;
            }
            set { }
        }

        private int _AbandonFrozen;

        public int AbandonFrozen
        {
            get { return _AbandonFrozen; }
            set
            {
                if (_AbandonFrozen == value) return;
                _AbandonFrozen = value;
                Notify("AbandonFrozen");
            }
        }

        private int _CombLongPosition;

        public int CombLongPosition
        {
            get { return _CombLongPosition; }
            set
            {
                if (_CombLongPosition == value) return;
                _CombLongPosition = value;
                Notify("CombLongPosition");
            }
        }

        private int _CombShortPosition;

        public int CombShortPosition
        {
            get { return _CombShortPosition; }
            set
            {
                if (_CombShortPosition == value) return;
                _CombShortPosition = value;
                Notify("CombShortPosition");
            }
        }

        private int _CombLongFrozen;

        public int CombLongFrozen
        {
            get { return _CombLongFrozen; }
            set
            {
                if (_CombLongFrozen == value) return;
                _CombLongFrozen = value;
                Notify("CombLongFrozen");
            }
        }

        private int _CombShortFrozen;

        public int CombShortFrozen
        {
            get { return _CombShortFrozen; }
            set
            {
                if (_CombShortFrozen == value) return;
                _CombShortFrozen = value;
                Notify("CombShortFrozen");
            }
        }

        private int _Covered;

        /// <summary>
        /// Update overloads write _Covered directly, so this notification fires only on direct
        /// assignment.
        /// </summary>
        public int Covered
        {
            get { return _Covered; }
            set
            {
                if (_Covered == value) return;
                _Covered = value;
                Notify("Covered");
            }
        }

        private int _TodayLongQty;

        public int TodayLongQty
        {
            get { return _TodayLongQty; }
            set
            {
                // Both Update overloads write _TodayLongQty directly, so this setter's
                // notification fires only when the property itself is assigned.
                if (_TodayLongQty == value) return;
                _TodayLongQty = value;
                Notify("TodayLongQty");
            }
        }

        private int _TodayShortQty;

        public int TodayShortQty
        {
            get { return _TodayShortQty; }
            set
            {
                if (_TodayShortQty == value) return;
                _TodayShortQty = value;
                Notify("TodayShortQty");
            }
        }

        private int _YdLongQty;

        public int YdLongQty
        {
            get { return _YdLongQty; }
            set
            {
                // Filled by Update(Position) from the YdOrg quantity through the backing field,
                // without notification.
                if (_YdLongQty == value) return;
                _YdLongQty = value;
                Notify("YdLongQty");
            }
        }

        private int _YdShortQty;

        public int YdShortQty
        {
            get { return _YdShortQty; }
            set
            {
                if (_YdShortQty == value) return;
                _YdShortQty = value;
                Notify("YdShortQty");
            }
        }

        public string ETheoryString
        {
            get
            {
                // The decimal.MinValue sentinel shows "-"; the field's initial 0 shows a formatted
                // zero.
                if (ETheory == decimal.MinValue) return "-";
                if (Common.Detail_int)
                    return ETheory.ToString("N0");
                return ETheory.ToString("N");
            }
        }

        private decimal _TdBuyAvgPrice;

        public decimal TdBuyAvgPrice
        {
            get
            {
                return _TdBuyAvgPrice;
            }
            set
            {
                // A change refreshes the display text and recomputes today's profit.
                if (_TdBuyAvgPrice == value) return;
                _TdBuyAvgPrice = value;
                Notify("TdBuyAvgPriceString");
                CalcTdProfit();
            }
        }

        public string TdBuyAvgPriceString
        {
            get
            {
                // decimal.MinValue shows "-". Digits come from the tick size as in AvgPriceString.
                if (TdBuyAvgPrice == decimal.MinValue) return "-";
                var info = TCoreAPI.Util.GetInstrumentInfo(Symbol);
                int _Digit = -1;
                decimal NEW_TICK;
                NEW_TICK = 0;
                if (decimal.TryParse(info.TickSize, out NEW_TICK))
                {
                    string _str = NEW_TICK.ToString();
                    if (_str.IndexOf('.') > 0)
                    {
                        _Digit = _str.Length - _str.IndexOf('.') - 1;
                    }
                    else
                    {
                        _Digit = 0;
                    }
                    // With a parsable tick size, the price is cast to long, which drops any
                    // fraction, and passed to the instrument's display converter with tick
                    // decimals plus Common.ShowDigitLength; long.MinValue shows "-".
                    return (TdBuyAvgPrice == long.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(Symbol, (long)TdBuyAvgPrice, true, _Digit + Common.ShowDigitLength);
                }
                // An unparsable tick size falls back to the plain decimal text.
                return TdBuyAvgPrice.ToString();
            }
        }

        private decimal _TdSellAvgPrice;

        public decimal TdSellAvgPrice
        {
            get
            {
                return _TdSellAvgPrice;
            }
            set
            {
                if (_TdSellAvgPrice == value) return;
                // A change refreshes the sell average text and recomputes today's profit.
                _TdSellAvgPrice = value;
                Notify("TdSellAvgPriceString");
                CalcTdProfit();
            }
        }

        public string TdSellAvgPriceString
        {
            get
            {
                // Same sentinel, tick-digit and display-conversion path as TdBuyAvgPriceString,
                // for the sell side.
                if (TdSellAvgPrice == decimal.MinValue) return "-";
                var info = TCoreAPI.Util.GetInstrumentInfo(Symbol);
                int _Digit = -1;
                decimal NEW_TICK;
                NEW_TICK = 0;
                if (decimal.TryParse(info.TickSize, out NEW_TICK))
                {
                    string _str = NEW_TICK.ToString();
                    if (_str.IndexOf('.') > 0)
                    {
                        _Digit = _str.Length - _str.IndexOf('.') - 1;
                    }
                    else
                    {
                        _Digit = 0;
                    }
                    return (TdSellAvgPrice == long.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(Symbol, (long)TdSellAvgPrice, true, _Digit + Common.ShowDigitLength);
                }
                return TdSellAvgPrice.ToString();
            }
        }

        private decimal _LongAvgPrice;

        /// <summary>
        /// 買方均價
        /// </summary>
        public decimal LongAvgPrice
        {
            get
            {
                return _LongAvgPrice;
            }
            set
            {
                if (_LongAvgPrice == value) return;
                // A change notifies LongAvgPriceString, which returns stored source text and
                // therefore does not change with this value.
                _LongAvgPrice = value;
                Notify("LongAvgPrice");
                Notify("LongAvgPriceString");
            }
        }

        private string _LongAvgPriceString;

        public string LongAvgPriceString
        {
            get
            {
                // Returns the text copied from the source, and assignments are ignored; the Update
                // overloads write it through the backing field.
                return _LongAvgPriceString;
            }
            set { }
        }

        private decimal _ShortAvgPrice;

        /// <summary>
        /// 賣方均價
        /// </summary>
        public decimal ShortAvgPrice
        {
            get
            {
                return _ShortAvgPrice;
            }
            set
            {
                if (_ShortAvgPrice == value) return;
                _ShortAvgPrice = value;
                Notify("ShortAvgPrice");
                Notify("ShortAvgPriceString");
            }
        }

        private string _ShortAvgPriceString;

        public string ShortAvgPriceString
        {
            get
            {
                // Stored source text; the setter ignores assignments.
                return _ShortAvgPriceString;
            }
            set { }
        }

        private string _OpenPriceString;

        public string OpenPriceString
        {
            get
            {
                // Stored source text; only the Update overloads write it.
                return _OpenPriceString;
            }
            set { }
        }

        private string _Exchange;

        public string Exchange
        {
            // Set at construction from the source; it also forms the prefix of GroupName when the
            // symbol map has no entry.
            get
            {
                return _Exchange;
            }
            set
            {
                if (_Exchange == value) return;
                _Exchange = value;
                Notify("Exchange");
            }
        }

        private string _ProductType;

        public string ProductType
        {
            get
            {
                return _ProductType;
            }
            set
            {
                if (_ProductType == value) return;
                _ProductType = value;
                Notify("ProductType");
            }
        }

        private string _SpreadType;

        public string SpreadType
        {
            get
            {
                return _SpreadType;
            }
            set
            {
                if (_SpreadType == value) return;
                _SpreadType = value;
                Notify("SpreadType");
            }
        }

        private string _Strike;

        /// <summary>
        /// Normalized strike built in the constructor, e.g. "18,000.00" becomes "18000".
        /// </summary>
        public string Strike
        {
            get
            {
                return _Strike;
            }
            set
            {
                if (_Strike == value) return;
                _Strike = value;
                Notify("Strike");
            }
        }

        /// <summary>
        /// Starts at decimal.MinValue, so InOutValueString shows "-" until a value is set.
        /// </summary>
        private decimal _InOutValue = decimal.MinValue;

        public decimal InOutValue
        {
            get
            {
                return _InOutValue;
            }
            set
            {
                if (_InOutValue == value) return;
                _InOutValue = value;
                Notify("InOutValue");
                Notify("InOutValueString");
            }
        }

        public string InOutValueString
        {
            get
            {
                // The sentinel shows "-"; otherwise the value follows the Detail_int precision
                // rule. Assignments to this text are ignored.
                if (InOutValue == decimal.MinValue) return "-";
                if (Common.Detail_int)
                    return InOutValue.ToString("N0");
                return InOutValue.ToString("N");
            }
            set
            {
            }
        }

        private int _Lock_ExecFrozen;

        public int Lock_ExecFrozen
        {
            get
            {
                return _Lock_ExecFrozen;
            }
            set
            {
                if (_Lock_ExecFrozen == value) return;
                _Lock_ExecFrozen = value;
                Notify("Lock_ExecFrozen");
            }
        }

        private int _LongAvailable;
        private int _ShortAvailable;

        private int _TodayBuyQty;

        public int TodayBuyQty
        {
            get
            {
                return _TodayBuyQty;
            }
            set
            {
                if (_TodayBuyQty == value) return;
                _TodayBuyQty = value;
                Notify("TodayBuyQty");
                // A change recomputes today's profit, since the buy and sell counts choose the
                // branch in CalcTdProfit.
                CalcTdProfit();
            }
        }

        private int _TodaySellQty;

        public int TodaySellQty
        {
            get
            {
                return _TodaySellQty;
            }
            set
            {
                if (_TodaySellQty == value) return;
                _TodaySellQty = value;
                Notify("TodaySellQty");
                // A change recomputes today's profit, as for TodayBuyQty.
                CalcTdProfit();
            }
        }

        private int _TodayTotalQty;

        public int TodayTotalQty
        {
            get
            {
                return _TodayTotalQty;
            }
            set
            {
                if (_TodayTotalQty == value) return;
                // Written by both Update overloads as buys plus sells.
                _TodayTotalQty = value;
                Notify("TodayTotalQty");
            }
        }

        private string _OptionStyle;

        public string OptionStyle
        {
            get
            {
                return _OptionStyle;
            }
            set
            {
                if (_OptionStyle == value) return;
                _OptionStyle = value;
                Notify("OptionStyle");
            }
        }

        #region Public 變數

        /// <summary>
        /// Plain public fields; WPF data binding works on properties, not fields, so these two are
        /// reachable only from code.
        /// </summary>
        public int ValueType;

        public int itemCount;

        #endregion Public 變數

        /// <summary>
        /// Raised through Notify. Clone copies its handler list into the clone.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when any handler is attached. Names are plain
        /// strings checked by nothing, so a misspelled name notifies nothing a binding listens to.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
