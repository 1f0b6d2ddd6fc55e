/*
 * Holds one position row for a WPF grid and keeps the grid in step by raising PropertyChanged. The
 * long constructor copies a broker position record into fields. It then derives the side,
 * available size, days left, product type, month, underlying and display names from the
 * dot-separated symbol, and ends by running SetBtnEnable and UpdateExerciseVisibility. Setters
 * compare before storing, so equal values raise nothing, and many also notify dependent display
 * and Sort_ names and rerun calculations: for example DayPL and Commission drive NetPL, and a new
 * strike or future price drives the exercise markers. Callers push quote values through the
 * setters and call CalcPositionCost, CalcOpenCost and CalcPositionLeverageRatio themselves. In
 * numeric fields long.MinValue means "no value" and is shown as '-'.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using I4Framework;
using static I4Framework.Define;

using Newtonsoft.Json;


using TCoreAPI;
using System.Windows;
namespace Order
{
    /// <summary>
    /// One grid row per position, or per detail line when isdetail is set. Most values come in
    /// three forms: a raw property, an XxxString for display that shows '-' for the sentinel, and a
    /// Sort_Xxx decimal that grids can order on. Setters check equality first and raise
    /// PropertyChanged only on a real change. They then notify dependent names and rerun the
    /// recalculations that read the new value.
    /// </summary>
    public class PositionData : INotifyPropertyChanged
    {

        public Hashtable hash_reportid_qty = new Hashtable();

        private string _ProfitLoss = "-";
        private string _FutureOrOption = "";
        public string _OpenProfitLoss = "-";
        private bool _IsShow = true;
        private string _Account = "";
        private string _AccountName = "";
        private string _Product = "";
        private string _ProductName = "";
        private string _Underlying = "";
        private string _LongShort = "";
        /// <summary>
        /// Percent texts start as '-' until a P/L or cost setter computes them; their Sort_ forms
        /// parse '-' as 0.
        /// </summary>
        private string _OpenPLPercent = "-";
        private string _DayPLPercent = "-";
        private string _NetPLPercent = "-";
        private string _Month = "";
        private string _BrokerID = "";
        private string _Symbol = "";
        private string _SymbolA = "";
        private string _SymbolB = "";
        private string _CurrencyToSystem = "";
        private string _ShowTradingPrice = "";
        private string _TradingPriceChange = "";
        private string _SetPRIADJ = "";
        /// <summary>
        /// Starts at the long.MinValue sentinel, so TodayProfitString shows '-' and
        /// ColorTodayProfit stays 0 until a real figure is assigned.
        /// </summary>
        private decimal _TodayProfit = long.MinValue;
        /// <summary>
        /// Both today-average prices start at the sentinel, so their display strings read '-' until
        /// a price arrives.
        /// </summary>
        private long _TdBuyAvgPrice = long.MinValue;
        private long _TdSellAvgPrice = long.MinValue;

        /// <summary>
        /// Option combination and hedge codes are stored raw; OptCombCodeString, HedgeFlagString
        /// and HedgeFlag2String turn them into localized text.
        /// </summary>
        private string _OptCombID = "";
        private string _OptCombCode = "";
        private string _HedgeFlag = "";
        private string _HedgeFlag2 = "";

        /// <summary>
        /// Market-value totals start at the sentinel. DecimalConverttoString turns it into '-', and
        /// CalcPositionLeverageRatio treats a sentinel AbsMarketValue as "no ratio".
        /// </summary>
        private decimal _AbsMarketValue = long.MinValue;
        private decimal _SumLongMarketValue = long.MinValue;
        private decimal _SumShortMarketValue = long.MinValue;
        private decimal _SumNetMarketValue = long.MinValue;


        /// <summary>
        /// The sentinel start makes PositionLeverageRatioString show '-' until
        /// CalcPositionLeverageRatio finds margin data.
        /// </summary>
        private decimal _PositionLeverageRatio = long.MinValue;

        /// <summary>
        /// Qty is used as a size whose sign is decided elsewhere. AvailableAmount takes its
        /// absolute value, and QtyDelta, CalcPositionCost and CalcOpenCost negate it when
        /// SumShortQty exceeds SumLongQty.
        /// </summary>
        private int _Qty;
        private int _YQty;
        private int _TQty;
        private int _SumLongQty;
        private int _SumShortQty;
        /// <summary>
        /// Prices held as long are integer-scaled. Display goes through Util.ConvertToDisplay or
        /// ConvertToDisplay2, and CalcPositionCost and CalcOpenCost divide by 10000000000 before
        /// multiplying by the point value.
        /// </summary>
        private long _AvgPrice;
        private long _OpenPrice;
        private long _LongOpenPrice;
        private long _ShortOpenPrice;
        /// <summary>
        /// P/L fields default to 0, not to the sentinel. The constructor parks _DayPL at the
        /// sentinel first when day_pl is zero, so that the DayPL setter still runs its
        /// recalculation.
        /// </summary>
        private decimal _OpenPL;
        private decimal _DayPL;
        private decimal _NetPL;
        private bool _BtnEnable;
        private int _Side;
        private string _CallPut;
        private string _EndDate;
        private string _HV20;
        private string _IV;
        private string _BIV;
        private string _SIV;
        private string _PIV;
        /// <summary>
        /// These long-typed greek fields only gate the quantity-weighted columns: when one is
        /// Int64.MinValue the matching QtyDelta, QtyGamma, QtyTheta or QtyVega shows '-'. The
        /// greeks themselves are kept as text.
        /// </summary>
        private long _DeltaLong;
        private long _GammaLong;
        private long _ThetaLong;
        private long _VegaLong;
        private string _Delta;
        private string _Gamma;
        private string _Theta;
        private string _Vega;
        private string _Rho;
        private int _BidVolume;
        private int _AskVolume;
        private string _StrikePrice;
        private decimal _RealValue;
        private decimal _PositionCost;
        /// <summary>
        /// Quote prices are kept as the text they arrive in. Sort_ properties parse them for
        /// ordering, and the calculation paths parse them with TryParse, where text that fails to
        /// parse counts as 0.
        /// </summary>
        private string _TradingPrice;
        private string _UpperLimitPrice;
        private string _LowerLimitPrice;
        private string _ReferencePrice;
        private string _Change;
        private string _ChangePercent;
        private decimal _MarketValue;
        private string _Bid;
        private string _Ask;
        private string _Mid;
        private string _Theory;
        private string _Liquidation;
        private string _PrevSettlementPrice;
        private string _SettlementPrice;
        private string _SettlementPriceChange;
        private string _SettlementPriceChangePercent;
        private string _Future;
        private string _FutureName;
        private string _FutureTradingPrice;
        private string _FutureSettlementPrice;
        private string _FuturePrevSettlementPrice;
        private string _FutureChange;
        private string _FutureChangePercent;
        /// <summary>
        /// Margin and commission amounts; their String forms render the sentinel as '-'.
        /// </summary>
        private decimal _UsedMargin;
        private decimal _FrozenMargin;
        private decimal _Commission;
        private string _PLMark;
        private string _PLTrading;
        private string _MarksChg;
        private string _MarksMargin;
        private string _IVChg;
        private string _SL;
        private string _TP;
        private string _CurrencyToClient;
        /// <summary>
        /// Color fields hold integer codes that the setters derive. For value columns, 0 means zero
        /// or no value, 1 positive and 2 negative. ColorSide uses 3 when SumLongQty exceeds
        /// SumShortQty and 4 otherwise.
        /// </summary>
        private int _ColorTrade;
        private int _ColorTrade2;
        private int _ColorUpper;
        private int _ColorLower;
        private int _ColorChange;
        private int _ColorValue;
        private int _ColorDayPL;
        private int _ColorOpenPL;
        private int _ColorNetPL;
        private int _ColorPositionCost;
        private int _ColorOpenCost;
        private int _ColorSide;
        private int _ColorQty;
        private int _ColorTheory;
        private int _ColorMid;
        private int _ColorBid;
        private int _ColorAsk;
        private int _ColorAvgPrice;
        private int _ColorSettlementPrice;
        private int _ColorFuture;
        private int _ColorTodayProfit;
        private bool _IsAnalysis;
        private bool _EnableAnalysis;
        private bool _IsFilter;
        private bool _IsExpand;
        private bool _IsDetail;
        private string _UID;
        private string _StrategyNo;
        private string _Strategy;
        private string _GroupPrice;
        private int _GroupQty;
        /// <summary>
        /// Written by UpdateExerciseVisibility. It is 1 when a call's future price is above the
        /// strike or a put's is below it, and 2 otherwise or when either price is missing.
        /// </summary>
        public int ValueType;
        /// <summary>
        /// Set to the row itself by the full constructor; dataobj exposes it and callers may
        /// replace it.
        /// </summary>
        private object _dataobj;
        private object _QuoteData;
        private object _QuoteDataGreeks;

        /// <summary>
        /// Leaves every field at its initializer. Symbol stays null and no derivation runs, so
        /// members that split or prefix-test Symbol need Symbol set before they are read.
        /// </summary>
        public PositionData()
        {

        }


        /// <summary>
        /// Takes the broker's position record as positional arguments, many of them the same type,
        /// so argument order is the contract. Fields are copied first and derived values are
        /// computed from them afterwards. Several steps below read fields assigned earlier in this
        /// body, so moving assignments can change the results.
        /// </summary>
        public PositionData(string account, string product, string side, int qty, int tqty, int yqty, int sumlongqty, int sumshortqty, long avgprice, long longavgprice, long shortavgprice, decimal day_pl, decimal open_pl, string brokerid, string symbol, string symbola, string symbolb, string currencytosystem, string accountname, decimal usedmargin, decimal frozenmargin, decimal commission, string strikeprice, string callput, string settlementprice, string prevsettlementprice, string uid, string strategyno, string groupprice, int groupqty, bool isdetail,
            int frozenamount, int longfrozen, int shortfrozen, decimal longfrozenamount, decimal shortfrozenamount, int openvolume, int closevolume, decimal positioncost, decimal opencost, decimal openamount, decimal closeamount, decimal closeprofitbydate, decimal closeprofitbytrade, decimal premargin, decimal frozencash, decimal cashin, int strikefrozen, decimal strikefrozenamount, int abandonfrozen, int comblongposition, int combshortposition, int comblongfrozen, int combshortfrozen, int covered, int todaylongqty, int todayshortqty, int ydlongqty, int ydshortqty, int workinglong, int workingshort, string time, int lockexecfrozen, int longavailable, int shortavailable, int todaybuyqty, int todaysellqty, int todaytotalqty, long openprice, string exchange, string enddate, string spreadtype, string spreadTypeString, int longselfclosevolume, int shortselfclosevolume, string setPRIADJ, string optCombID, string optCombCode, int optCombEnableAmount, string hedgeflag, string hedgeflag2)
        {
            // dataobj starts out pointing at this row.
            _dataobj = this;

            _Future = "";
            _LongSelfCloseVolume = longselfclosevolume;
            _ShortSelfCloseVolume = shortselfclosevolume;
            _SetPRIADJ = setPRIADJ;
            _Account = account;
            _Product = product;
            _LongShort = side;
            _Qty = qty;
            _TQty = tqty;
            _YQty = yqty;
            _SumLongQty = sumlongqty;
            _SumShortQty = sumshortqty;

            // Average prices stay as scaled integers; their String properties format them per
            // instrument on each read.
            _AvgPrice = avgprice;
            _LongAvgPrice = longavgprice;
            _ShortAvgPrice = shortavgprice;

            _AccountName = accountname;

            // Commission and PositionCost are assigned before the DayPL setter runs further down,
            // because that setter reads both.
            _UsedMargin = usedmargin;
            _FrozenMargin = frozenmargin;
            _Commission = commission;
            _StrikePrice = strikeprice;
            _CallPut = callput;
            _SettlementPrice = settlementprice;
            _PrevSettlementPrice = prevsettlementprice;
            // FrozenAmount must be in place before the AvailableAmount calculation below reads it.
            _FrozenAmount = frozenamount;

            _OptCombID = optCombID;
            _OptCombCode = optCombCode;
            _OptCombEnableAmount = optCombEnableAmount;
            _HedgeFlag = hedgeflag;
            _HedgeFlag2 = hedgeflag2;

            _LongFrozen = longfrozen;
            _ShortFrozen = shortfrozen;
            _LongFrozenAmount = longfrozenamount;
            _ShortFrozenAmount = shortfrozenamount;
            _OpenVolume = openvolume;
            _CloseVolume = closevolume;
            // PositionCost and OpenCost go straight into fields here, bypassing their setters. The
            // percentages and colors those setters would drive are produced later by the DayPL and
            // OpenPL setters.
            _PositionCost = positioncost;
            _OpenCost = opencost;
            _OpenAmount = openamount;
            _CloseAmount = closeamount;
            _CloseProfitByDate = closeprofitbydate;
            _CloseProfitByTrade = closeprofitbytrade;
            _PreMargin = premargin;
            _FrozenCash = frozencash;
            _CashIn = cashin;
            _StrikeFrozen = strikefrozen;
            _StrikeFrozenAmount = strikefrozenamount;
            _AbandonFrozen = abandonfrozen;
            _CombLongPosition = comblongposition;
            _CombShortPosition = combshortposition;
            _CombLongFrozen = comblongfrozen;
            _CombShortFrozen = combshortfrozen;
            _Covered = covered;
            _TodayLongQty = todaylongqty;
            _TodayShortQty = todayshortqty;
            _YdLongQty = ydlongqty;
            _YdShortQty = ydshortqty;
            _WorkingLong = workinglong;
            _WorkingShort = workingshort;
            _Time = time;
            _Exchange = exchange;
            _EndDate = enddate;
            _SpreadType = spreadtype;
            _SpreadTypeString = spreadTypeString;
            _Lock_ExecFrozen = lockexecfrozen;
            _LongAvailable = longavailable;
            _ShortAvailable = shortavailable;
            _TodayBuyQty = todaybuyqty;
            _TodaySellQty = todaysellqty;
            _TodayTotalQty = todaytotalqty;
            // OpenPrice is assigned directly; OpenPriceString formats it on demand.
            _OpenPrice = openprice;
            // OptionStyle is not among the arguments and always starts as '0'.
            _OptionStyle = "0";
            _ProductName = "";

            // Available size is the held size minus the frozen size, both taken as absolute values
            // and cast back to int. Example: Qty 10 and FrozenAmount 3 give 7. The AvailableAmount
            // getter repeats this on every read, so this value is only the starting state.
            try
            {
                decimal dQry = Math.Abs(_Qty);
                decimal dFrz = Math.Abs(_FrozenAmount);
                _AvailableAmount = (int)(dQry - dFrz);
            }
            catch (Exception ex2)
            {
                // A failure is logged with message and stack trace, and construction continues
                // with whatever AvailableAmount held.
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex2.Message + Environment.NewLine + ex2.StackTrace });
            }
            // A net short row carries a negative available size: with SumLongQty 0 and SumShortQty
            // 10, the 7 above becomes -7.
            if (this.SumLongQty < this.SumShortQty)
            {
                _AvailableAmount = -(_AvailableAmount);
            }



            // side must be a numeric string; LongShort maps '1' and '2' to localized Buy and Sell
            // text. A non-numeric value throws FormatException out of the constructor.
            _Side = int.Parse(side);
            _IsExpand = false;
            _IsDetail = isdetail;
            // Summary rows show the expander and detail rows hide it. Hidden keeps the element's
            // layout space, unlike Collapsed.
            if (_IsDetail == false)
            {
                _ExpanderVisibility = Visibility.Visible;
            }
            else
            {
                _ExpanderVisibility = Visibility.Hidden;
            }


            _UID = uid;
            _StrategyNo = strategyno;
            _GroupPrice = groupprice;
            _GroupQty = groupqty;
            // The strategy display name is looked up only when a strategy number is given; an
            // empty number leaves Strategy empty.
            if (_StrategyNo != "")
            {
                _Strategy = ToggleButtons.GetStrategyName(_StrategyNo);
            }
            else
            {
                _Strategy = "";
            }

            // The symbol parts are stored here, but GetSymbolAB further down may overwrite SymbolA
            // and SymbolB.
            _Symbol = symbol;
            _SymbolA = symbola;
            _SymbolB = symbolb;
            // The second dot-separated segment of the symbol is stored in FutureOrOption unless it
            // is 'S'; for 'A.B.C' that segment is 'B'. A non-empty symbol without a dot has no
            // second segment and throws IndexOutOfRangeException here.
            if (symbol != "")
            {

                string[] symbols = symbol.Split('.');
                string futureOrOption = symbols[1];
                if (futureOrOption != "S")
                {
                    this.FutureOrOption = futureOrOption;

                }
            }


            // _DayPL already defaults to 0, so a zero day_pl would hit the setter's equality check
            // and skip NetPL, DayPLPercent and ColorDayPL. Parking the field at the sentinel first
            // makes 0 count as a change. OpenPL gets no such step, so a zero open_pl leaves
            // OpenPLPercent at '-'.
            if (day_pl == decimal.Zero)
            {
                _DayPL = long.MinValue;
            }
            // Example: day_pl 500, commission 20 and position cost 10000 give NetPL 480,
            // DayPLPercent '5.00%' and NetPLPercent '4.80%'.
            this.DayPL = day_pl;
            // The OpenPL setter reads OpenCost, assigned above, to build OpenPLPercent.
            this.OpenPL = open_pl;

            _BrokerID = brokerid;

            // SetBtnEnable compares SumLongQty and SumShortQty with LongAvailable and
            // ShortAvailable, all assigned above, and stores the result in BtnEnable.
            SetBtnEnable();

            _CurrencyToSystem = currencytosystem;
            _IsAnalysis = false;
            _EnableAnalysis = false;
            _IsFilter = false;
            _ColorPositionCost = 0;
            _IsShow = true;
            // Month is the fifth dot-separated segment when the symbol has at least five;
            // otherwise it stays empty.
            if (symbol != null && symbol != "")
            {
                string[] strs = symbol.Split('.');
                if (strs.Length >= 5)
                {
                    _Month = strs[4];
                }
            }
            _Underlying = Util.GetUnderlying(symbol);



            // All exercise markers start collapsed. UpdateExerciseVisibility returns at once for
            // symbols not starting with 'TC.O.', so on those rows the markers stay collapsed.
            _ExerciseVisibility1 = Visibility.Collapsed;
            _ExerciseVisibility2 = Visibility.Collapsed;
            _ExerciseVisibility3 = Visibility.Collapsed;
            _ExerciseVisibility4 = Visibility.Collapsed;
            _TimeCloseVisibility = Visibility.Collapsed;

            // Counts whole days from today to EndDate and stores them in LeftDay. A value that
            // fails to convert, including null, is swallowed by the empty catch and leaves LeftDay
            // at 0. A past date gives a negative count.
            try
            {
                // An empty EndDate skips the calculation, and LeftDay keeps 0.
                if (this.EndDate != "")
                {
                    int InclusiveDays = -1;

                    // Today is cut to midnight by formatting and reparsing, so the hour does not
                    // matter: at 15:00, an end date of tomorrow still counts as 1 day, not 0.
                    DateTime _Start = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));

                    string endDate = this.EndDate;
                    if (endDate.Length == 8)
                    {
                        // An eight-character yyyyMMdd value gets slashes after the fourth and
                        // sixth characters so Convert.ToDateTime can read it.
                        endDate = endDate.Substring(0, 4) + "/" + endDate.Substring(4, 2) + "/" + endDate.Substring(6, 2);
                    }
                    DateTime _End = Convert.ToDateTime(endDate);

                    TimeSpan DiffResult = _End.Subtract(_Start);

                    InclusiveDays = DiffResult.Days;
                    this.LeftDay = InclusiveDays;
                }

            }
            catch (Exception)
            {

            }
            // Recomputes LeftDay for option symbols and decides which exercise markers and which
            // near-expiry marker to show, using StrikePrice, CallPut and SumLongQty assigned
            // above.
            UpdateExerciseVisibility();


            // ProductType is segments two to four of the symbol joined by dots, so 'A.B.C.D.E'
            // gives 'B.C.D'. A symbol with fewer than four segments is used whole. Symbol must be
            // non-null at this point.
            string[] symbolscode = Symbol.Split('.');
            if (symbolscode.Length >= 4)
            {
                string q = symbolscode[1] + "." + symbolscode[2] + "." + symbolscode[3];
                // Only the field is written here, so no ProductType notification is raised during
                // construction.
                _ProductType = q;
            }
            else
            {
                _ProductType = Symbol;
            }


            // GetSymbolAB may rewrite SymbolA and SymbolB through ref, and the product lookup
            // right after passes those updated values, so these two calls must stay in this order.
            Common.GetSymbolAB(_Symbol, ref _SymbolA, ref _SymbolB);
            Common.GetProductAndProductName(_Symbol, _SymbolA, _SymbolB, _SpreadType, _SpreadTypeString, ref _Product, ref _ProductName);

            // Symbols containing either marker get a fixed display trading price of 100. It is set
            // through the property, so Sort_ShowTradingPrice is notified too.
            if (_Symbol.Contains("SHRQ88") || _Symbol.Contains("SZRQ88"))
            {
                ShowTradingPrice = (100).ToString();
            }

            // The result of GetInstrumentInfo is dereferenced directly, so it must return an
            // object for this symbol.
            _TradeSymbol = Util.GetInstrumentInfo(_Symbol).Instrument;
        }

        string _TradeSymbol;
        /// <summary>
        /// Setters in this class return early on an equal value, so PropertyChanged fires only on a
        /// real change; the same shape repeats for most properties below.
        /// </summary>
        public string TradeSymbol
        {
            get
            {
                return _TradeSymbol;
            }
            set
            {
                if (_TradeSymbol == value)
                {
                    return;
                }
                _TradeSymbol = value;
                Notify("TradeSymbol");
            }
        }

        public string ProfitLoss
        {
            get
            {
                return _ProfitLoss;
            }
            set
            {
                if (_ProfitLoss == value)
                {
                    return;
                }
                _ProfitLoss = value;
                Notify("ProfitLoss");
            }
        }

        /// <summary>
        /// Set by the constructor from the symbol's second segment; it stays empty for type 'S'.
        /// </summary>
        public string FutureOrOption
        {
            get
            {
                return _FutureOrOption;
            }
            set
            {
                if (_FutureOrOption == value)
                {
                    return;
                }
                _FutureOrOption = value;
                Notify("FutureOrOption");
            }
        }

        /// <summary>
        /// When this rate is nonzero and not the sentinel, CalcPositionLeverageRatio uses it
        /// instead of looking a rate up.
        /// </summary>
        decimal _ExchangeRate;
        public decimal ExchangeRate
        {
            get
            {
                return _ExchangeRate;
            }
            set
            {
                if (_ExchangeRate == value)
                {
                    return;
                }
                _ExchangeRate = value;
                Notify("ExchangeRate");
            }
        }

        /// <summary>
        /// Returns empty text and ignores writes.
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





        bool _HasPrice;
        public bool HasPrice
        {
            get
            {
                return _HasPrice;
            }
            set
            {
                if (_HasPrice == value)
                {
                    return;
                }
                _HasPrice = value;
                Notify("HasPrice");
            }
        }

        /// <summary>
        /// Changing visibility calls CalcMarketValue after notifying.
        /// </summary>
        public bool IsShow
        {
            get
            {
                return _IsShow;
            }
            set
            {
                if (_IsShow == value)
                {
                    return;
                }
                _IsShow = value;
                Notify("IsShow");
                CalcMarketValue();
            }
        }

        /// <summary>
        /// Raises ShowAccount rather than Account, because ShowAccount is computed from this value
        /// and BrokerID.
        /// </summary>
        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                if (_Account == value)
                {
                    return;
                }
                _Account = value;
                Notify("ShowAccount");
            }
        }

        public string AccountName
        {
            get
            {
                return _AccountName;
            }
            set
            {
                if (_AccountName == value)
                {
                    return;
                }
                _AccountName = value;
                Notify("ShowAccount");
            }
        }



        /// <summary>
        /// The account display name is resolved in this order. First, an entry in
        /// ToggleButtons.dict_brokerAcc_showName keyed 'BrokerID-Account'. Next, the whole account
        /// when it starts with '1998_' or '1999_'. Otherwise, the second '-' separated piece.
        /// Example: 'X-123' shows '123', 'A-B-C' shows 'B', and '123' shows '123'. Writes are
        /// ignored.
        /// </summary>
        public string ShowAccount
        {
            get
            {
                if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(BrokerID + "-" + Account))
                {
                    return ToggleButtons.dict_brokerAcc_showName[BrokerID + "-" + Account];
                }
                else
                {


                    if (Account.StartsWith("1998_") || Account.StartsWith("1999_"))
                    {
                        return Account;
                    }

                    string[] strs = Account.Split('-');
                    if (strs.Length > 1)
                    {
                        return strs[1];
                    }
                    else
                    {
                        return Account;
                    }
                }
            }
            set
            {

            }
        }




        public string Product
        {
            get
            {
                return _Product;
            }
            set
            {
                if (_Product == value)
                {
                    return;
                }
                _Product = value;
                Notify("Product");
            }
        }

        /// <summary>
        /// Filled in the constructor by Common.GetProductAndProductName.
        /// </summary>
        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                if (_ProductName == value)
                {
                    return;
                }
                _ProductName = value;
                Notify("ProductName");
            }
        }

        /// <summary>
        /// Set in the constructor from Util.GetUnderlying(symbol).
        /// </summary>
        public string Underlying
        {
            get
            {
                return _Underlying;
            }
            set
            {
                if (_Underlying == value)
                {
                    return;
                }
                _Underlying = value;
                Notify("Underlying");
            }
        }

        /// <summary>
        /// Maps the stored code to localized text. '1' gives Buy with a trailing ideographic space,
        /// '2' gives Sell with a leading one, and anything else gives empty text. The setter stores
        /// the raw code and does not change Side.
        /// </summary>
        public string LongShort
        {
            get
            {
                if (_LongShort == "1")
                {
                    return string.Format("{0}　", Func.GetResource("TradeReport.k49", "Buy").ToString());
                }
                else if (_LongShort == "2")
                {
                    return string.Format("　{0}", Func.GetResource("TradeReport.k50", "Sell").ToString());
                }
                else
                {
                    return "";
                }
            }
            set
            {
                if (_LongShort == value)
                {
                    return;
                }
                _LongShort = value;
                Notify("LongShort");
            }
        }

        /// <summary>
        /// The long size feeds QtyString, the quantity-weighted greek columns and ExerciseValue, so
        /// all of them are notified or recalculated here.
        /// </summary>
        public int SumLongQty
        {
            get
            {
                return _SumLongQty;
            }
            set
            {

                if (_SumLongQty == value)
                {
                    return;
                }
                _SumLongQty = value;
                Notify("SumLongQty");
                Notify("QtyString");
                Notify("Sort_QtyString");
                Notify("QtyDelta");
                Notify("Sort_QtyDelta");
                Notify("QtyGamma");
                Notify("Sort_QtyGamma");
                Notify("QtyTheta");
                Notify("Sort_QtyTheta");
                Notify("QtyVega");
                Notify("Sort_QtyVega");

                CalcExerciseValue();
            }
        }

        /// <summary>
        /// The short size changes the sign used by QtyString and the greek columns, and it feeds
        /// the button state, so those are refreshed here.
        /// </summary>
        public int SumShortQty
        {
            get
            {
                return _SumShortQty;
            }
            set
            {
                if (_SumShortQty == value)
                {
                    return;
                }
                _SumShortQty = value;
                Notify("SumShortQty");
                Notify("QtyString");
                Notify("Sort_QtyString");
                Notify("QtyDelta");
                Notify("Sort_QtyDelta");
                Notify("QtyGamma");
                Notify("Sort_QtyGamma");
                Notify("QtyTheta");
                Notify("Sort_QtyTheta");
                Notify("QtyVega");
                Notify("Sort_QtyVega");
                SetBtnEnable();

            }
        }

        public int TQty
        {
            get
            {
                return _TQty;
            }
            set
            {
                if (_TQty == value)
                {
                    return;
                }
                _TQty = value;
                Notify("TQty");
                Notify("TQtyString");
                Notify("Sort_TQtyString");
            }
        }

        /// <summary>
        /// Text of TQty for binding; writes are ignored.
        /// </summary>
        public string TQtyString
        {
            get
            {
                return _TQty.ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// Parses TQtyString back to a number for sorting after removing any '%'. Text that does
        /// not parse sorts as 0, and the Sort_ properties below follow the same parse-or-zero rule.
        /// </summary>
        public decimal Sort_TQtyString
        {
            get
            {
                decimal decTQtyString = 0;
                decimal.TryParse(this.TQtyString == null ? "" : this.TQtyString.Replace("%", ""), out decTQtyString);
                return decTQtyString;
            }
            set
            {
            }
        }

        /// <summary>
        /// YQtyString and its sort value are notified together with YQty.
        /// </summary>
        public int YQty
        {
            get
            {
                return _YQty;
            }
            set
            {
                if (_YQty == value)
                {
                    return;
                }
                _YQty = value;
                Notify("YQty");
                Notify("YQtyString");
                Notify("Sort_YQtyString");
            }
        }

        public string YQtyString
        {
            get
            {
                return _YQty.ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// Sort value for YQtyString under the parse-or-zero rule.
        /// </summary>
        public decimal Sort_YQtyString
        {
            get
            {
                decimal decYQtyString = 0;
                decimal.TryParse(this.YQtyString == null ? "" : this.YQtyString.Replace("%", ""), out decYQtyString);
                return decYQtyString;
            }
            set
            {
            }
        }

        /// <summary>
        /// Notifies AvailableAmount and the quantity-weighted greek columns, which all read Qty,
        /// then refreshes the button state.
        /// </summary>
        public int Qty
        {
            get
            {
                return _Qty;
            }
            set
            {
                if (_Qty == value)
                {
                    return;
                }
                _Qty = value;
                Notify("Qty");
                Notify("AvailableAmount");

                Notify("QtyDelta");
                Notify("Sort_QtyDelta");
                Notify("QtyGamma");
                Notify("Sort_QtyGamma");
                Notify("QtyTheta");
                Notify("Sort_QtyTheta");
                Notify("QtyVega");
                Notify("Sort_QtyVega");
                SetBtnEnable();
            }
        }

        /// <summary>
        /// Net position text: '0' when Qty is 0, otherwise SumLongQty minus SumShortQty. Example:
        /// Qty 5 with long 8 and short 3 shows '5'; long 2 and short 6 shows '-4'.
        /// </summary>
        public string QtyString
        {
            get
            {
                if (this.Qty == 0)
                {
                    return "0";
                }
                else
                {
                    return (this.SumLongQty - this.SumShortQty).ToString();
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Parses the net quantity text, so a net short row sorts below zero.
        /// </summary>
        public decimal Sort_QtyString
        {
            get
            {
                decimal qtyString = 0;
                decimal.TryParse(this.QtyString == null ? "" : this.QtyString.Replace("%", ""), out qtyString);
                return qtyString;
            }
            set
            {
            }
        }




        public long AvgPrice
        {
            get
            {
                return _AvgPrice;
            }
            set
            {
                if (_AvgPrice == value)
                {
                    return;
                }
                _AvgPrice = value;
                Notify("AvgPrice");
                Notify("AvgPriceString");
            }
        }

        /// <summary>
        /// Formats AvgPrice with a digit count taken from the instrument's tick size plus
        /// Common.ShowDigitLength. The count is the number of characters after the '.', so '0.01'
        /// gives 2 and '5' gives 0. Parsing into decimal keeps the text's scale, so '0.010' gives
        /// 3. When the tick size does not parse, ConvertToDisplay chooses the format. The sentinel
        /// shows '-'.
        /// </summary>
        public string AvgPriceString
        {
            get
            {
                string str = "";

                string s1 = this.Symbol;
                Util.InstrumentInfo pinfo = Util.GetInstrumentInfo(s1);
                int icount = -1;
                decimal tickSize = 0;
                if (decimal.TryParse(pinfo.TickSize, out tickSize))
                {
                    string tickSize2 = tickSize.ToString();
                    if (tickSize2.IndexOf('.') > 0)
                    {
                        icount = tickSize2.Length - tickSize2.IndexOf('.') - 1;
                    }
                    else
                    {
                        icount = 0;
                    }
                    str = this.AvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay2(s1, this.AvgPrice, true, icount + Common.ShowDigitLength);
                }
                else
                {
                    str = this.AvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay(s1, this.AvgPrice);
                }



                return str;
            }
            set
            {
            }
        }

        /// <summary>
        /// Setting open P/L refreshes its percentage of |OpenCost| and its color. Example: OpenPL
        /// -150 with OpenCost 3000 gives '-5.00%' and ColorOpenPL 2.
        /// </summary>
        public decimal OpenPL
        {
            get
            {
                return _OpenPL;
            }
            set
            {
                if (_OpenPL == value)
                {
                    return;
                }
                _OpenPL = value;
                Notify("OpenPL");
                Notify("OpenPLString");
                Notify("Sort_OpenPL");


                // A sentinel or zero OpenCost yields '-' instead of dividing by zero.
                decimal dc = this.OpenCost == long.MinValue ? 0 : this.OpenCost;
                if (dc == decimal.Zero)
                {
                    OpenPLPercent = "-";
                }
                else
                {
                    if (_OpenPL == long.MinValue)
                    {
                        OpenPLPercent = "-";
                    }
                    else
                    {
                        OpenPLPercent = string.Format("{0:F2}%", _OpenPL / Math.Abs(dc) * 100);
                    }
                }

                if (_OpenPL == long.MinValue)
                {
                    ColorOpenPL = 0;
                }
                else
                {
                    if (_OpenPL == decimal.Zero)
                    {
                        this.ColorOpenPL = 0;
                    }
                    else if (_OpenPL > decimal.Zero)
                    {
                        this.ColorOpenPL = 1;
                    }
                    else if (_OpenPL < decimal.Zero)
                    {
                        this.ColorOpenPL = 2;
                    }
                }
            }
        }

        /// <summary>
        /// The sentinel shows '-'; other values go through DecimalConverttoString, which follows
        /// Common.isDecimal.
        /// </summary>
        public string OpenPLString
        {
            get
            {
                if (_OpenPL == long.MinValue)
                {
                    return "-";
                }
                else
                {
                    return DecimalConverttoString(_OpenPL);
                }

            }
            set
            {
            }
        }

        /// <summary>
        /// Sorts on the raw value, so a sentinel OpenPL sorts below any real figure.
        /// </summary>
        public decimal Sort_OpenPL
        {
            get
            {
                return this.OpenPL;
            }
            set
            {
            }
        }

        public string OpenPLPercent
        {
            get
            {
                return _OpenPLPercent;
            }
            set
            {
                if (_OpenPLPercent == value)
                {
                    return;
                }
                _OpenPLPercent = value;
                Notify("OpenPLPercent");
                Notify("Sort_OpenPLPercent");
            }
        }

        /// <summary>
        /// '-' and other non-numeric text sort as 0 once '%' is stripped.
        /// </summary>
        public decimal Sort_OpenPLPercent
        {
            get
            {
                decimal openPLPercent = 0;
                decimal.TryParse(this.OpenPLPercent == null ? "" : this.OpenPLPercent.Replace("%", ""), out openPLPercent);
                return openPLPercent;
            }
            set
            {

            }
        }

        /// <summary>
        /// Day P/L drives the daily figures. Setting it recomputes NetPL as DayPL minus Commission,
        /// its percentage of |PositionCost|, and ColorDayPL.
        /// </summary>
        public decimal DayPL
        {
            get
            {
                return _DayPL;
            }
            set
            {
                if (_DayPL == value)
                {
                    return;
                }
                _DayPL = value;
                Notify("DayPL");
                Notify("DayPLString");
                Notify("Sort_DayPL");

                // Sentinels count as 0 in the net figure: a sentinel DayPL with Commission 20
                // gives NetPL -20.
                decimal dCommission = this.Commission == long.MinValue ? 0 : this.Commission;
                decimal dDayPL = _DayPL == long.MinValue ? 0 : _DayPL;
                this.NetPL = dDayPL - dCommission;

                // The percent base is the absolute PositionCost. Example: DayPL 250 with
                // PositionCost -5000 gives '5.00%'.
                decimal dc = this.PositionCost == long.MinValue ? 0 : this.PositionCost;
                if (dc == decimal.Zero)
                {
                    DayPLPercent = "-";
                }
                else
                {
                    if (_DayPL == long.MinValue)
                    {
                        DayPLPercent = "-";
                    }
                    else
                    {
                        DayPLPercent = string.Format("{0:F2}%", _DayPL / Math.Abs(dc) * 100);
                    }
                }

                if (_DayPL == long.MinValue)
                {
                    ColorDayPL = 0;
                }
                else
                {
                    if (_DayPL == decimal.Zero)
                    {
                        this.ColorDayPL = 0;
                    }
                    else if (_DayPL > decimal.Zero)
                    {
                        this.ColorDayPL = 1;
                    }
                    else if (_DayPL < decimal.Zero)
                    {
                        this.ColorDayPL = 2;
                    }
                }
            }
        }

        public string DayPLString
        {
            get
            {
                if (_DayPL == long.MinValue)
                {
                    return "-";
                }
                else
                {
                    return DecimalConverttoString(_DayPL);
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Raw-value sort, so a sentinel DayPL sorts below everything.
        /// </summary>
        public decimal Sort_DayPL
        {
            get
            {
                return this.DayPL;
            }
            set
            {
            }
        }

        public string DayPLPercent
        {
            get
            {
                return _DayPLPercent;
            }
            set
            {
                if (_DayPLPercent == value)
                {
                    return;
                }
                _DayPLPercent = value;
                Notify("DayPLPercent");
                Notify("Sort_DayPLPercent");
            }
        }

        /// <summary>
        /// Strips '%' and parses the text, so '-' sorts as 0.
        /// </summary>
        public decimal Sort_DayPLPercent
        {
            get
            {
                decimal intDayPLPercent = 0;
                decimal.TryParse(this.DayPLPercent == null ? "" : this.DayPLPercent.Replace("%", ""), out intDayPLPercent);
                return intDayPLPercent;
            }
            set
            {
            }
        }

        /// <summary>
        /// Notifies the string and sort forms, colors the value by its sign, then rebuilds
        /// NetPLPercent against |PositionCost|.
        /// </summary>
        public decimal NetPL
        {
            get
            {
                return _NetPL;
            }
            set
            {
                if (_NetPL == value)
                {
                    return;
                }
                _NetPL = value;

                Notify("NetPLString");
                Notify("Sort_NetPL");

                // A sentinel counts as zero here, so it gets color 0 like a true zero.
                decimal dc = this._NetPL == long.MinValue ? 0 : this._NetPL;
                if (dc > decimal.Zero)
                {
                    ColorNetPL = 1;
                }
                else if (dc < decimal.Zero)
                {
                    ColorNetPL = 2;
                }
                else
                {
                    ColorNetPL = 0;
                }

                if (this._NetPL == long.MinValue || _NetPL == long.MinValue)
                {
                    this.NetPLPercent = "-";
                }
                else
                {
                    // A zero or sentinel PositionCost writes '0%' on this path; otherwise the net
                    // figure is divided by the absolute cost, e.g. 480 over 10000 gives '4.80%'.
                    decimal dpc = this.PositionCost == long.MinValue ? 0 : this.PositionCost;
                    if (dpc == decimal.Zero)
                    {
                        NetPLPercent = "0%";
                    }
                    else
                        NetPLPercent = string.Format("{0:F2}%", dc / Math.Abs(dpc) * 100);
                }
            }
        }

        /// <summary>
        /// Read-only display of NetPL; DecimalConverttoString renders the sentinel as '-'.
        /// </summary>
        public string NetPLString
        {
            get
            {
                return DecimalConverttoString(_NetPL);
            }
        }

        public decimal Sort_NetPL
        {
            get
            {
                return this.NetPL;
            }
            set
            {
            }
        }

        public string NetPLPercent
        {
            get
            {
                return _NetPLPercent;
            }
            set
            {
                if (_NetPLPercent == value)
                {
                    return;
                }
                _NetPLPercent = value;
                Notify("NetPLPercent");
                Notify("Sort_NetPLPercent");
            }
        }

        /// <summary>
        /// '-' and '0%' both sort as 0.
        /// </summary>
        public decimal Sort_NetPLPercent
        {
            get
            {
                decimal netPLPercent = 0;
                decimal.TryParse(this.NetPLPercent == null ? "" : this.NetPLPercent.Replace("%", ""), out netPLPercent);
                return netPLPercent;
            }
            set
            {
            }
        }

        public bool BtnEnable
        {
            get
            {
                return _BtnEnable;
            }
            set
            {
                if (_BtnEnable == value)
                {
                    return;
                }
                _BtnEnable = value;
                Notify("BtnEnable");
            }
        }

        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                if (_BrokerID == value)
                {
                    return;
                }
                _BrokerID = value;
                Notify("BrokerID");
            }
        }

        /// <summary>
        /// Numeric side parsed by the constructor from the side code; LongShort keeps the text code
        /// separately.
        /// </summary>
        public int Side
        {
            get
            {
                return _Side;
            }
            set
            {
                if (_Side == value)
                {
                    return;
                }
                _Side = value;
                Notify("Side");
            }
        }

        /// <summary>
        /// Changing Symbol notifies only Symbol. Values the constructor derived from it
        /// (ProductType, Month, Underlying, TradeSymbol, FutureOrOption) are not recomputed.
        /// </summary>
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                if (_Symbol == value)
                {
                    return;
                }
                _Symbol = value;
                Notify("Symbol");
            }
        }

        public string SymbolA
        {
            get
            {
                return _SymbolA;
            }
            set
            {
                if (_SymbolA == value)
                {
                    return;
                }
                _SymbolA = value;
                Notify("SymbolA");
            }
        }

        public string SymbolB
        {
            get
            {
                return _SymbolB;
            }
            set
            {
                if (_SymbolB == value)
                {
                    return;
                }
                _SymbolB = value;
                Notify("SymbolB");
            }
        }

        public string CurrencyToSystem
        {
            get
            {
                return _CurrencyToSystem;
            }
            set
            {
                if (_CurrencyToSystem == value)
                {
                    return;
                }
                _CurrencyToSystem = value;
                Notify("CurrencyToSystem");
            }
        }

        /// <summary>
        /// Position cost is the base for DayPLPercent and NetPLPercent, so both are rebuilt here,
        /// followed by ColorPositionCost, ColorSide and ColorQty. Only the string and sort forms
        /// are notified.
        /// </summary>
        public decimal PositionCost
        {
            get
            {
                return _PositionCost;
            }
            set
            {
                if (_PositionCost == value)
                {
                    return;
                }
                _PositionCost = value;
                Notify("PositionCostString");
                Notify("Sort_PositionCost");

                // A zero or sentinel cost writes '-' to DayPLPercent, and to NetPLPercent a few
                // lines below.
                decimal dc = this.PositionCost == long.MinValue ? 0 : this.PositionCost;
                if (dc == decimal.Zero)
                {
                    DayPLPercent = "-";
                }
                else
                {
                    if (this.DayPL == long.MinValue)
                    {
                        DayPLPercent = "-";
                    }
                    else
                    {
                        DayPLPercent = string.Format("{0:F2}%", this.DayPL / Math.Abs(dc) * 100);
                    }
                }

                // A sentinel NetPL counts as 0, so with a valid cost the percentage is '0.00%'.
                decimal dcNetPL = this.NetPL == long.MinValue ? 0 : this.NetPL;
                if (dc == decimal.Zero)
                {
                    NetPLPercent = "-";
                }
                else
                {
                    NetPLPercent = string.Format("{0:F2}%", dcNetPL / Math.Abs(dc) * 100);
                }

                // The sentinel is negative, so it is excluded explicitly. For a zero or sentinel
                // cost, ColorPositionCost keeps its previous value.
                if (this.PositionCost > decimal.Zero)
                {
                    ColorPositionCost = 1;
                }
                else if (this.PositionCost < decimal.Zero && this.PositionCost != long.MinValue)
                {
                    ColorPositionCost = 2;
                }
                // Side and quantity colors follow the long and short sums: long 4 and short 1 give
                // ColorSide 3 and ColorQty 1; equal sums give 4 and 0.
                if (this.SumLongQty > this.SumShortQty)
                {
                    ColorSide = 3;
                }
                else
                {
                    ColorSide = 4;
                }

                if (this.SumLongQty > this.SumShortQty)
                {
                    ColorQty = 1;
                }
                else if (this.SumLongQty < this.SumShortQty)
                {
                    ColorQty = 2;
                }
                else
                {
                    ColorQty = 0;
                }

            }
        }

        public string PositionCostString
        {
            get
            {
                return DecimalConverttoString(_PositionCost);
            }
        }

        /// <summary>
        /// Raw-value sort, so a sentinel cost sorts lowest.
        /// </summary>
        public decimal Sort_PositionCost
        {
            get
            {
                return this.PositionCost;
            }
            set
            {
            }
        }

        /// <summary>
        /// A new trade price updates the option's intrinsic value when StrikePrice (not null and
        /// not '-') and CallPut are known. Calls take max(price - strike, 0) and puts take
        /// max(strike - price, 0), with CallPut matched case-insensitively. Example: strike 100 and
        /// price 104.5 give 4.5 for a call and 0 for a put. Text that does not parse counts as 0,
        /// and CalcMarketValue runs in every case.
        /// </summary>
        public string TradingPrice
        {
            get
            {
                return _TradingPrice;
            }
            set
            {
                if (_TradingPrice == value)
                {
                    return;
                }
                _TradingPrice = value;
                Notify("TradingPrice");

                if (this.StrikePrice != null && this.StrikePrice != "-" && this.CallPut != null)
                {
                    decimal tprice = 0, strikePrice = 0;
                    decimal.TryParse(this.TradingPrice, out tprice);
                    decimal.TryParse(this.StrikePrice, out strikePrice);
                    if (this.CallPut.ToLower() == "c")
                    {
                        this.RealValue = Math.Max(tprice - strikePrice, 0);
                    }
                    else if (this.CallPut.ToLower() == "p")
                    {
                        this.RealValue = Math.Max(strikePrice - tprice, 0);
                    }
                }
                CalcMarketValue();
            }
        }

        /// <summary>
        /// Display price kept apart from TradingPrice; the constructor fixes it at 100 for certain
        /// symbols.
        /// </summary>
        public string ShowTradingPrice
        {
            get
            {
                return _ShowTradingPrice;
            }
            set
            {
                if (_ShowTradingPrice == value)
                {
                    return;
                }
                _ShowTradingPrice = value;
                Notify("ShowTradingPrice");
                Notify("Sort_ShowTradingPrice");
            }
        }

        public string TradingPriceChange
        {
            get
            {
                return _TradingPriceChange;
            }
            set
            {
                if (_TradingPriceChange == value)
                {
                    return;
                }
                _TradingPriceChange = value;
                Notify("TradingPriceChange");
            }
        }

        /// <summary>
        /// No null check is needed because decimal.TryParse returns false for null, so the sort
        /// value becomes 0.
        /// </summary>
        public decimal Sort_ShowTradingPrice
        {
            get
            {
                decimal sortTradingPrice = 0;
                decimal.TryParse(this.ShowTradingPrice, out sortTradingPrice);
                return sortTradingPrice;
            }
            set
            {
            }
        }

        /// <summary>
        /// Parses TradingPrice the same way; text that does not parse sorts as 0.
        /// </summary>
        public decimal Sort_TradingPrice
        {
            get
            {
                decimal sortTradingPrice = 0;
                decimal.TryParse(this.TradingPrice, out sortTradingPrice);
                return sortTradingPrice;
            }
            set
            {
            }
        }

        public string UpperLimitPrice
        {
            get
            {
                return _UpperLimitPrice;
            }
            set
            {
                if (_UpperLimitPrice == value)
                {
                    return;
                }
                _UpperLimitPrice = value;
                Notify("UpperLimitPrice");
                Notify("Sort_UpperLimitPrice");
            }
        }

        /// <summary>
        /// Parse-or-zero sort value for the upper limit price.
        /// </summary>
        public decimal Sort_UpperLimitPrice
        {
            get
            {
                decimal upperLimitPrice = 0;
                decimal.TryParse(this.UpperLimitPrice == null ? "" : this.UpperLimitPrice.Replace("%", ""), out upperLimitPrice);
                return upperLimitPrice;
            }
            set
            {
            }
        }

        public string LowerLimitPrice
        {
            get
            {
                return _LowerLimitPrice;
            }
            set
            {
                if (_LowerLimitPrice == value)
                {
                    return;
                }
                _LowerLimitPrice = value;
                Notify("LowerLimitPrice");
                Notify("Sort_LowerLimitPrice");
            }
        }

        public decimal Sort_LowerLimitPrice
        {
            get
            {
                decimal lowerLimitPrice = 0;
                decimal.TryParse(this.LowerLimitPrice == null ? "" : this.LowerLimitPrice.Replace("%", ""), out lowerLimitPrice);
                return lowerLimitPrice;
            }
            set
            {
            }
        }

        public string Change
        {
            get
            {
                return _Change;
            }
            set
            {
                if (_Change == value)
                {
                    return;
                }
                _Change = value;
                Notify("Change");
                Notify("Sort_Change");
            }
        }

        /// <summary>
        /// Removes '%' and the up and down arrow characters before parsing. The sort value's sign
        /// therefore comes only from a minus sign in the text: '▲1.25' sorts as 1.25.
        /// </summary>
        public decimal Sort_Change
        {
            get
            {
                decimal change = 0;
                decimal.TryParse(this.Change == null ? "" : this.Change.Replace("%", "").Replace("▼", "").Replace("▲", ""), out change);
                return change;
            }
            set
            {
            }
        }

        public string ChangePercent
        {
            get
            {
                return _ChangePercent;
            }
            set
            {
                if (_ChangePercent == value)
                {
                    return;
                }
                _ChangePercent = value;
                Notify("ChangePercent");
            }
        }

        /// <summary>
        /// ColorValue is 0 only for the sentinel; a value of exactly zero leaves the previous color
        /// in place. Colors are set before the value notifications are raised.
        /// </summary>
        public decimal MarketValue
        {
            get
            {
                return _MarketValue;
            }
            set
            {
                if (_MarketValue == value)
                {
                    return;
                }
                _MarketValue = value;
                if (_MarketValue == long.MinValue)
                {
                    ColorValue = 0;
                }
                else
                {
                    if (_MarketValue > decimal.Zero)
                    {
                        ColorValue = 1;
                    }
                    else if (_MarketValue < decimal.Zero)
                    {
                        ColorValue = 2;
                    }
                }

                Notify("MarketValue");
                Notify("MarketValueString");
                Notify("Sort_MarketValue");
            }
        }

        /// <summary>
        /// Absolute market value, read by CalcPositionLeverageRatio as its numerator.
        /// </summary>
        public decimal AbsMarketValue
        {
            get
            {
                return _AbsMarketValue;
            }
            set
            {
                if (_AbsMarketValue == value)
                {
                    return;
                }
                _AbsMarketValue = value;
                Notify("AbsMarketValueString");
            }
        }

        public string AbsMarketValueString
        {
            get
            {
                return DecimalConverttoString(_AbsMarketValue);
            }
            set
            {

            }
        }

        /// <summary>
        /// Totals assigned from outside this class; only their string forms are notified.
        /// </summary>
        public decimal SumLongMarketValue
        {
            get
            {
                return _SumLongMarketValue;
            }
            set
            {
                if (_SumLongMarketValue == value)
                {
                    return;
                }
                _SumLongMarketValue = value;
                Notify("SumLongMarketValueString");
            }
        }

        public string SumLongMarketValueString
        {
            get
            {
                return DecimalConverttoString(_SumLongMarketValue);
            }
            set
            {

            }
        }

        public decimal SumShortMarketValue
        {
            get
            {
                return _SumShortMarketValue;
            }
            set
            {
                if (_SumShortMarketValue == value)
                {
                    return;
                }
                _SumShortMarketValue = value;
                Notify("SumShortMarketValueString");
            }
        }

        public string SumShortMarketValueString
        {
            get
            {
                return DecimalConverttoString(_SumShortMarketValue);
            }
            set
            {

            }
        }

        public decimal SumNetMarketValue
        {
            get
            {
                return _SumNetMarketValue;
            }
            set
            {
                if (_SumNetMarketValue == value)
                {
                    return;
                }
                _SumNetMarketValue = value;
                Notify("SumNetMarketValueString");
            }
        }

        public string SumNetMarketValueString
        {
            get
            {

                return DecimalConverttoString(_SumNetMarketValue);
            }
            set
            {

            }
        }

        public decimal PositionLeverageRatio
        {
            get
            {
                return _PositionLeverageRatio;
            }
            set
            {
                if (_PositionLeverageRatio == value)
                {
                    return;
                }
                _PositionLeverageRatio = value;
                Notify("PositionLeverageRatioString");
            }
        }

        /// <summary>
        /// 'N' formatting gives group separators and two decimals in the current culture, e.g.
        /// 1234.5 shows as '1,234.50' under en-US. The sentinel shows '-'.
        /// </summary>
        public string PositionLeverageRatioString
        {
            get
            {
                if (_PositionLeverageRatio != long.MinValue)
                {
                    return _PositionLeverageRatio.ToString("N");
                }
                else
                {
                    return "-";
                }
            }
            set
            {

            }
        }

        /// <summary>
        /// Read-only display; the sentinel renders as '-'.
        /// </summary>
        public string MarketValueString
        {
            get
            {
                return DecimalConverttoString(_MarketValue);
            }
        }

        /// <summary>
        /// Raw-value sort, so a sentinel market value sorts lowest.
        /// </summary>
        public decimal Sort_MarketValue
        {
            get
            {
                return this.MarketValue;
            }
            set
            {
            }
        }

        /// <summary>
        /// Liquidation reads Bid or Ask depending on direction, so both setters notify it.
        /// </summary>
        public string Bid
        {
            get
            {
                return _Bid;
            }
            set
            {
                if (_Bid == value)
                {
                    return;
                }
                _Bid = value;
                Notify("Bid");
                Notify("Sort_Bid");
                Notify("Liquidation");
            }
        }

        /// <summary>
        /// Parse-or-zero sort value; a null or empty Bid sorts as 0.
        /// </summary>
        public decimal Sort_Bid
        {
            get
            {
                decimal bid = 0;
                decimal.TryParse(this.Bid == null ? "" : this.Bid.Replace("%", ""), out bid);
                return bid;
            }
            set
            {
            }
        }

        public string Ask
        {
            get
            {
                return _Ask;
            }
            set
            {
                if (_Ask == value)
                {
                    return;
                }
                _Ask = value;
                Notify("Ask");
                Notify("Sort_Ask");
                Notify("Liquidation");
            }
        }

        public decimal Sort_Ask
        {
            get
            {
                decimal ask = 0;
                decimal.TryParse(this.Ask == null ? "" : this.Ask.Replace("%", ""), out ask);
                return ask;
            }
            set
            {
            }
        }

        /// <summary>
        /// Mid is shown only when Bid, Ask and the stored mid are all non-null. Otherwise the
        /// getter returns '-' and, as a side effect, resets ColorMid to 0, which raises ColorMid.
        /// </summary>
        public string Mid
        {
            get
            {
                if (this.Bid != null && this.Ask != null && this._Mid != null)
                {
                    return _Mid;
                }
                else
                {
                    ColorMid = 0;

                    return "-";
                }

            }
            set
            {
                if (_Mid == value)
                {
                    return;
                }
                _Mid = value;
                Notify("Mid");
                Notify("Sort_Mid");
            }
        }

        /// <summary>
        /// The theory color is computed only when the reference, upper limit and lower limit prices
        /// are all present. Each price is converted to the instrument's trade integer with
        /// Util.ConvertToTrade before Common.getColorType compares them. Without those three
        /// prices, ColorTheory keeps its last value.
        /// </summary>
        public string Theory
        {
            get
            {
                return _Theory;
            }
            set
            {
                if (_Theory == value)
                {
                    return;
                }
                _Theory = value;
                if (_Theory != null && this.ReferencePrice != null && this.UpperLimitPrice != null && this.LowerLimitPrice != null)
                {
                    Int64 itheory = Util.ConvertToTrade(Symbol, _Theory);
                    Int64 ireferenceprice = Util.ConvertToTrade(Symbol, this.ReferencePrice);
                    Int64 iupperlimit = Util.ConvertToTrade(Symbol, this.UpperLimitPrice);
                    Int64 ilowerlimit = Util.ConvertToTrade(Symbol, this.LowerLimitPrice);
                    ColorTheory = Common.getColorType(1, itheory, ireferenceprice, iupperlimit, ilowerlimit);
                }
                Notify("Theory");
                Notify("Sort_Theory");
            }
        }

        /// <summary>
        /// Parse-or-zero sort value for the theory price.
        /// </summary>
        public decimal Sort_Theory
        {
            get
            {
                decimal theory = 0;
                decimal.TryParse(this.Theory == null ? "" : this.Theory.Replace("%", ""), out theory);
                return theory;
            }
            set
            {
            }
        }

        /// <summary>
        /// The liquidation price follows direction: a net long row (SumLongQty above SumShortQty)
        /// shows Ask, and a flat or net short row shows Bid. The getter is computed from these
        /// values, not from the value the setter stores.
        /// </summary>
        public string Liquidation
        {
            get
            {
                if (this.SumLongQty > this.SumShortQty)
                {
                    return this.Ask;
                }
                else
                {
                    return this.Bid;
                }

            }
            set
            {
                if (_Liquidation == value)
                {
                    return;
                }
                _Liquidation = value;
                Notify("Liquidation");
                Notify("Sort_Liquidation");
            }
        }

        /// <summary>
        /// Intrinsic value, set by the TradingPrice setter.
        /// </summary>
        public decimal RealValue
        {
            get
            {

                return _RealValue;
            }
            set
            {
                if (_RealValue == value)
                {
                    return;
                }
                _RealValue = value;
                Notify("RealValueString");
                Notify("Sort_RealValue");
            }
        }

        /// <summary>
        /// Read-only display of RealValue.
        /// </summary>
        public string RealValueString
        {
            get
            {
                return DecimalConverttoString(_RealValue);
            }
        }

        public decimal Sort_RealValue
        {
            get
            {
                return _RealValue;
            }
            set
            {
            }
        }

        public decimal UsedMargin
        {
            get
            {
                return _UsedMargin;
            }
            set
            {
                if (_UsedMargin == value)
                {
                    return;
                }
                _UsedMargin = value;
                Notify("UsedMarginString");
                Notify("Sort_UsedMargin");
            }
        }

        public string UsedMarginString
        {
            get
            {
                return DecimalConverttoString(_UsedMargin);
            }
        }

        /// <summary>
        /// Raw-value sort on UsedMargin.
        /// </summary>
        public decimal Sort_UsedMargin
        {
            get
            {
                return this.UsedMargin;
            }
            set
            {
            }
        }

        public decimal FrozenMargin
        {
            get
            {

                return _FrozenMargin;
            }
            set
            {
                if (_FrozenMargin == value)
                {
                    return;
                }
                _FrozenMargin = value;
                Notify("FrozenMarginString");
                Notify("Sort_FrozenMargin");
            }
        }

        public string FrozenMarginString
        {
            get
            {
                return DecimalConverttoString(_FrozenMargin);
            }
        }

        public decimal Sort_FrozenMargin
        {
            get
            {
                return this.FrozenMargin;
            }
            set
            {
            }
        }

        /// <summary>
        /// Commission also feeds NetPL, which is recomputed exactly as in the DayPL setter with
        /// sentinels taken as 0: DayPL 500 and a new Commission 35 give NetPL 465.
        /// </summary>
        public decimal Commission
        {
            get
            {
                return _Commission;
            }
            set
            {
                if (_Commission == value)
                {
                    return;
                }
                _Commission = value;
                Notify("CommissionString");
                Notify("Sort_Commission");


                decimal dCommission = this.Commission == long.MinValue ? 0 : this.Commission;
                decimal dDayPL = _DayPL == long.MinValue ? 0 : _DayPL;
                this.NetPL = dDayPL - dCommission;
            }
        }

        public string CommissionString
        {
            get
            {
                return DecimalConverttoString(_Commission);
            }
        }

        public decimal Sort_Commission
        {
            get
            {
                return this.Commission;
            }
            set
            {
            }
        }

        /// <summary>
        /// Set only by CalcExerciseValue in this class.
        /// </summary>
        decimal _ExerciseValue;
        public decimal ExerciseValue
        {
            get
            {
                return _ExerciseValue;
            }
            set
            {
                if (_ExerciseValue == value)
                {
                    return;
                }
                _ExerciseValue = value;
                Notify("ExerciseValue");
                Notify("ExerciseValueString");
            }
        }

        /// <summary>
        /// Read-only display of ExerciseValue; the sentinel renders as '-'.
        /// </summary>
        public string ExerciseValueString
        {
            get
            {
                return DecimalConverttoString(_ExerciseValue);
            }
        }

        public string Future
        {
            get
            {
                return _Future;
            }
            set
            {
                if (_Future == value)
                {
                    return;
                }
                _Future = value;
                Notify("Future");
            }
        }

        public string FutureName
        {
            get
            {
                return _FutureName;
            }
            set
            {
                if (_FutureName == value)
                {
                    return;
                }
                _FutureName = value;
                Notify("FutureName");
            }
        }

        /// <summary>
        /// The future price feeds the exercise markers, InOutValue and ExerciseValue, so all three
        /// are refreshed after notifying.
        /// </summary>
        public string FutureTradingPrice
        {
            get
            {
                return _FutureTradingPrice;
            }
            set
            {
                if (_FutureTradingPrice == value)
                {
                    return;
                }
                _FutureTradingPrice = value;
                Notify("FutureTradingPrice");
                Notify("Sort_FutureTradingPrice");

                UpdateExerciseVisibility();
                UpdateInOutValue();

                CalcExerciseValue();
            }
        }

        /// <summary>
        /// Parse-or-zero sort value for the future's trade price.
        /// </summary>
        public decimal Sort_FutureTradingPrice
        {
            get
            {
                decimal futureTradingPrice = 0;
                decimal.TryParse(this.FutureTradingPrice == null ? "" : this.FutureTradingPrice.Replace("%", ""), out futureTradingPrice);
                return futureTradingPrice;
            }
            set
            {
            }
        }



        public string FutureChange
        {
            get
            {
                return _FutureChange;
            }
            set
            {
                if (_FutureChange == value)
                {
                    return;
                }
                _FutureChange = value;
                Notify("FutureChange");
                Notify("Sort_FutureChange");
            }
        }

        /// <summary>
        /// Strips '%' and both arrow characters like Sort_Change, so only a minus sign in the text
        /// makes the value negative.
        /// </summary>
        public decimal Sort_FutureChange
        {
            get
            {
                decimal futureChange = 0;
                decimal.TryParse(this.FutureChange == null ? "" : this.FutureChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out futureChange);
                return futureChange;
            }
            set
            {
            }
        }

        public string FutureChangePercent
        {
            get
            {
                return _FutureChangePercent;
            }
            set
            {
                if (_FutureChangePercent == value)
                {
                    return;
                }
                _FutureChangePercent = value;
                Notify("FutureChangePercent");
                Notify("Sort_FutureChangePercent");
            }
        }
        public decimal Sort_FutureChangePercent
        {
            get
            {
                decimal futureChangePercent = 0;
                decimal.TryParse(this.FutureChangePercent == null ? "" : this.FutureChangePercent.Replace("%", ""), out futureChangePercent);
                return futureChangePercent;
            }
            set
            {
            }
        }

        /// <summary>
        /// The settlement price is the first choice in UpdateInOutValue's price chain, so
        /// InOutValue is refreshed.
        /// </summary>
        public string FutureSettlementPrice
        {
            get
            {
                return _FutureSettlementPrice;
            }
            set
            {
                if (_FutureSettlementPrice == value)
                {
                    return;
                }
                _FutureSettlementPrice = value;
                Notify("FutureSettlementPrice");

                UpdateInOutValue();
            }
        }

        /// <summary>
        /// Last fallback in the same price chain; InOutValue is refreshed.
        /// </summary>
        public string FuturePrevSettlementPrice
        {
            get
            {
                return _FuturePrevSettlementPrice;
            }
            set
            {
                if (_FuturePrevSettlementPrice == value)
                {
                    return;
                }
                _FuturePrevSettlementPrice = value;
                Notify("FuturePrevSettlementPrice");
                UpdateInOutValue();
            }
        }

        public string ReferencePrice
        {
            get
            {
                return _ReferencePrice;
            }
            set
            {
                if (_ReferencePrice == value)
                {
                    return;
                }
                _ReferencePrice = value;
                Notify("ReferencePrice");
                Notify("Sort_ReferencePrice");
            }
        }

        /// <summary>
        /// Parse-or-zero sort value for the reference price.
        /// </summary>
        public decimal Sort_ReferencePrice
        {
            get
            {
                decimal referencePrice = 0;
                decimal.TryParse(this.ReferencePrice == null ? "" : this.ReferencePrice.Replace("%", ""), out referencePrice);
                return referencePrice;
            }
            set
            {
            }
        }

        /// <summary>
        /// Triggers CalcMarketValue after notifying.
        /// </summary>
        public string PrevSettlementPrice
        {
            get
            {
                return _PrevSettlementPrice;
            }
            set
            {
                if (_PrevSettlementPrice == value)
                {
                    return;
                }
                _PrevSettlementPrice = value;
                Notify("PrevSettlementPrice");
                Notify("Sort_PrevSettlementPrice");

                CalcMarketValue();
            }
        }

        public decimal Sort_PrevSettlementPrice
        {
            get
            {
                decimal prevSettlementPrice = 0;
                decimal.TryParse(this.PrevSettlementPrice == null ? "" : this.PrevSettlementPrice.Replace("%", ""), out prevSettlementPrice);
                return prevSettlementPrice;
            }
            set
            {
            }
        }

        public string SettlementPrice
        {
            get
            {
                return _SettlementPrice;
            }
            set
            {
                if (_SettlementPrice == value)
                {
                    return;
                }
                _SettlementPrice = value;
                Notify("SettlementPrice");
                Notify("Sort_SettlementPrice");
            }
        }

        public decimal Sort_SettlementPrice
        {
            get
            {
                decimal settlementPrice = 0;
                decimal.TryParse(this.SettlementPrice == null ? "" : this.SettlementPrice.Replace("%", ""), out settlementPrice);
                return settlementPrice;
            }
            set
            {
            }
        }

        public string SettlementPriceChange
        {
            get
            {
                return _SettlementPriceChange;
            }
            set
            {
                if (_SettlementPriceChange == value)
                {
                    return;
                }
                _SettlementPriceChange = value;
                Notify("SettlementPriceChange");
                Notify("Sort_SettlementPriceChange");
            }
        }

        /// <summary>
        /// Strips '%' and both arrow characters before parsing, as Sort_Change does.
        /// </summary>
        public decimal Sort_SettlementPriceChange
        {
            get
            {
                decimal settlementPriceChange = 0;
                decimal.TryParse(this.SettlementPriceChange == null ? "" : this.SettlementPriceChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out settlementPriceChange);
                return settlementPriceChange;
            }
            set
            {
            }
        }

        public string SettlementPriceChangePercent
        {
            get
            {
                return _SettlementPriceChangePercent;
            }
            set
            {
                if (_SettlementPriceChangePercent == value)
                {
                    return;
                }
                _SettlementPriceChangePercent = value;
                Notify("SettlementPriceChangePercent");
                Notify("Sort_SettlementPriceChangePercent");
            }
        }

        public decimal Sort_SettlementPriceChangePercent
        {
            get
            {
                decimal settlementPriceChangePercent = 0;
                decimal.TryParse(this.SettlementPriceChangePercent == null ? "" : this.SettlementPriceChangePercent.Replace("%", ""), out settlementPriceChangePercent);
                return settlementPriceChangePercent;
            }
            set
            {
            }
        }

        public long OpenPrice
        {
            get
            {
                return _OpenPrice;
            }
            set
            {
                if (_OpenPrice == value)
                {
                    return;
                }
                _OpenPrice = value;
                Notify("OpenPrice");
                Notify("OpenPriceString");
            }
        }

        /// <summary>
        /// Same tick-size formatting as AvgPriceString, but a sentinel OpenPrice shows empty text
        /// rather than '-'.
        /// </summary>
        public string OpenPriceString
        {
            get
            {
                string str = "";
                Util.InstrumentInfo pinfo = Util.GetInstrumentInfo(Symbol);
                int icount = -1;
                decimal tickSize = 0;
                if (decimal.TryParse(pinfo.TickSize, out tickSize))
                {
                    string tickSize2 = tickSize.ToString();
                    if (tickSize2.IndexOf('.') > 0)
                    {
                        icount = tickSize2.Length - tickSize2.IndexOf('.') - 1;
                    }
                    else
                    {
                        icount = 0;
                    }
                    str = OpenPrice == long.MinValue ? "" : Util.ConvertToDisplay2(Symbol, OpenPrice, true, icount + Common.ShowDigitLength);
                }
                else
                {
                    str = OpenPrice == long.MinValue ? "" : Util.ConvertToDisplay(Symbol, OpenPrice);
                }



                return str;
            }
            set
            {
            }
        }

        public long ShortOpenPrice
        {
            get
            {
                return _ShortOpenPrice;
            }
            set
            {
                if (_ShortOpenPrice == value)
                {
                    return;
                }
                _ShortOpenPrice = value;
                Notify("ShortOpenPrice");
                Notify("ShortOpenPriceString");
            }
        }

        /// <summary>
        /// Same formatting as AvgPriceString for the short open price; the sentinel shows '-'.
        /// </summary>
        public string ShortOpenPriceString
        {
            get
            {
                string str = "";
                Util.InstrumentInfo pinfo = Util.GetInstrumentInfo(Symbol);
                int icount = -1;
                decimal tickSize = 0;
                if (decimal.TryParse(pinfo.TickSize, out tickSize))
                {
                    string tickSize2 = tickSize.ToString();
                    if (tickSize2.IndexOf('.') > 0)
                    {
                        icount = tickSize2.Length - tickSize2.IndexOf('.') - 1;
                    }
                    else
                    {
                        icount = 0;
                    }
                    str = ShortOpenPrice == long.MinValue ? "-" : Util.ConvertToDisplay2(Symbol, ShortOpenPrice, true, icount + Common.ShowDigitLength);
                }
                else
                {
                    str = ShortOpenPrice == long.MinValue ? "-" : Util.ConvertToDisplay(Symbol, ShortOpenPrice);
                }



                return str;
            }
            set
            {
            }
        }

        public long LongOpenPrice
        {
            get
            {
                return _LongOpenPrice;
            }
            set
            {
                if (_LongOpenPrice == value)
                {
                    return;
                }
                _LongOpenPrice = value;
                Notify("LongOpenPrice");
                Notify("LongOpenPriceString");
            }
        }

        /// <summary>
        /// Same formatting as AvgPriceString for the long open price; the sentinel shows '-'.
        /// </summary>
        public string LongOpenPriceString
        {
            get
            {
                string str = "";
                Util.InstrumentInfo pinfo = Util.GetInstrumentInfo(Symbol);
                int icount = -1;
                decimal tickSize = 0;
                if (decimal.TryParse(pinfo.TickSize, out tickSize))
                {
                    string tickSize2 = tickSize.ToString();
                    if (tickSize2.IndexOf('.') > 0)
                    {
                        icount = tickSize2.Length - tickSize2.IndexOf('.') - 1;
                    }
                    else
                    {
                        icount = 0;
                    }
                    str = LongOpenPrice == long.MinValue ? "-" : Util.ConvertToDisplay2(Symbol, LongOpenPrice, true, icount + Common.ShowDigitLength);
                }
                else
                {
                    str = LongOpenPrice == long.MinValue ? "-" : Util.ConvertToDisplay(Symbol, LongOpenPrice);
                }



                return str;
            }
            set
            {
            }
        }

        public int ColorTrade
        {
            get
            {
                return _ColorTrade;
            }
            set
            {
                if (_ColorTrade == value)
                {
                    return;
                }
                _ColorTrade = value;
                Notify("ColorTrade");
            }
        }

        public int ColorTrade2
        {
            get
            {
                return _ColorTrade2;
            }
            set
            {
                if (_ColorTrade2 == value)
                {
                    return;
                }
                _ColorTrade2 = value;
                Notify("ColorTrade2");
            }
        }

        public int ColorUpper
        {
            get
            {
                return _ColorUpper;
            }
            set
            {
                if (_ColorUpper == value)
                {
                    return;
                }
                _ColorUpper = value;
                Notify("ColorUpper");
            }
        }

        public int ColorLower
        {
            get
            {
                return _ColorLower;
            }
            set
            {
                if (_ColorLower == value)
                {
                    return;
                }
                _ColorLower = value;
                Notify("ColorLower");
            }
        }

        public int ColorChange
        {
            get
            {
                return _ColorChange;
            }
            set
            {
                if (_ColorChange == value)
                {
                    return;
                }
                _ColorChange = value;
                Notify("ColorChange");
            }
        }

        public int ColorValue
        {
            get
            {
                return _ColorValue;
            }
            set
            {
                if (_ColorValue == value)
                {
                    return;
                }
                _ColorValue = value;
                Notify("ColorValue");
            }
        }

        public int ColorOpenPL
        {
            get
            {
                return _ColorOpenPL;
            }
            set
            {
                if (_ColorOpenPL == value)
                {
                    return;
                }
                _ColorOpenPL = value;
                Notify("ColorOpenPL");
            }
        }

        public int ColorDayPL
        {
            get
            {
                return _ColorDayPL;
            }
            set
            {
                if (_ColorDayPL == value)
                {
                    return;
                }
                _ColorDayPL = value;
                Notify("ColorDayPL");
            }
        }

        public int ColorNetPL
        {
            get
            {
                return _ColorNetPL;
            }
            set
            {
                if (_ColorNetPL == value)
                {
                    return;
                }
                _ColorNetPL = value;
                Notify("ColorNetPL");
            }
        }





        public int ColorPositionCost
        {
            get
            {
                return _ColorPositionCost;
            }
            set
            {
                if (_ColorPositionCost == value)
                {
                    return;
                }
                _ColorPositionCost = value;
                Notify("ColorPositionCost");
            }
        }


        public int ColorOpenCost
        {
            get
            {
                return _ColorOpenCost;
            }
            set
            {
                if (_ColorOpenCost == value)
                {
                    return;
                }
                _ColorOpenCost = value;
                Notify("ColorOpenCost");
            }
        }


        public int ColorSide
        {
            get
            {
                return _ColorSide;
            }
            set
            {
                if (_ColorSide == value)
                {
                    return;
                }
                _ColorSide = value;
                Notify("ColorSide");
            }
        }

        public int ColorQty
        {
            get
            {
                return _ColorQty;
            }
            set
            {
                if (_ColorQty == value)
                {
                    return;
                }
                _ColorQty = value;
                Notify("ColorQty");
            }
        }

        public int ColorTheory
        {
            get
            {
                return _ColorTheory;
            }
            set
            {
                if (_ColorTheory == value)
                {
                    return;
                }
                _ColorTheory = value;
                Notify("ColorTheory");
            }
        }

        public int ColorMid
        {
            get
            {
                return _ColorMid;
            }
            set
            {
                if (_ColorMid == value)
                {
                    return;
                }
                _ColorMid = value;
                Notify("ColorMid");
            }
        }

        /// <summary>
        /// ColorLiquidation picks between ColorBid and ColorAsk, so both setters notify it.
        /// </summary>
        public int ColorBid
        {
            get
            {
                return _ColorBid;
            }
            set
            {
                if (_ColorBid == value)
                {
                    return;
                }
                _ColorBid = value;
                Notify("ColorBid");
                Notify("ColorLiquidation");
            }
        }

        public int ColorAsk
        {
            get
            {
                return _ColorAsk;
            }
            set
            {
                if (_ColorAsk == value)
                {
                    return;
                }
                _ColorAsk = value;
                Notify("ColorAsk");
                Notify("ColorLiquidation");
            }
        }

        /// <summary>
        /// Same direction rule as Liquidation: net long takes ColorAsk, otherwise ColorBid. Writes
        /// are ignored.
        /// </summary>
        public int ColorLiquidation
        {
            get
            {
                if (this.SumLongQty > this.SumShortQty)
                {
                    return ColorAsk;
                }
                else
                {
                    return ColorBid;
                }
            }
            set
            {
            }
        }

        public int ColorAvgPrice
        {
            get
            {
                return _ColorAvgPrice;
            }
            set
            {
                if (_ColorAvgPrice == value)
                {
                    return;
                }
                _ColorAvgPrice = value;
                Notify("ColorAvgPrice");
            }
        }

        public int ColorSettlementPrice
        {
            get
            {
                return _ColorSettlementPrice;
            }
            set
            {
                if (_ColorSettlementPrice == value)
                {
                    return;
                }
                _ColorSettlementPrice = value;
                Notify("ColorSettlementPrice");
            }
        }

        public int ColorFuture
        {
            get
            {
                return _ColorFuture;
            }
            set
            {
                if (_ColorFuture == value)
                {
                    return;
                }
                _ColorFuture = value;
                Notify("ColorFuture");
            }
        }

        /// <summary>
        /// Derived from the sign of TodayProfit in its setter.
        /// </summary>
        public int ColorTodayProfit
        {
            get
            {
                return _ColorTodayProfit;
            }
            set
            {
                if (_ColorTodayProfit == value)
                {
                    return;
                }
                _ColorTodayProfit = value;
                Notify("ColorTodayProfit");
            }
        }

        /// <summary>
        /// Starts false when built by the full constructor.
        /// </summary>
        public bool IsAnalysis
        {
            get
            {
                return _IsAnalysis;
            }
            set
            {
                if (_IsAnalysis == value)
                {
                    return;
                }
                _IsAnalysis = value;
                Notify("IsAnalysis");
            }
        }

        public bool EnableAnalysis
        {
            get
            {
                return _EnableAnalysis;
            }
            set
            {
                if (_EnableAnalysis == value)
                {
                    return;
                }
                _EnableAnalysis = value;
                Notify("EnableAnalysis");
            }
        }

        /// <summary>
        /// Marks this row's symbol as filtered in the shared Common.list_filter_position_symbol,
        /// adding it at most once and removing it when cleared. It then broadcasts
        /// 'OrderManager_FilterPositionSymbol'. The list is keyed by symbol, so clearing the flag
        /// on one row removes the entry for every row with that symbol.
        /// </summary>
        public bool IsFilter
        {
            get
            {
                return _IsFilter;
            }
            set
            {
                if (_IsFilter == value)
                {
                    return;
                }
                _IsFilter = value;
                Notify("IsFilter");

                if (_IsFilter)
                {
                    if (!Common.list_filter_position_symbol.Contains(Symbol))
                    {
                        Common.list_filter_position_symbol.Add(Symbol);
                    }
                }
                else
                {
                    if (Common.list_filter_position_symbol.Contains(Symbol))
                    {
                        Common.list_filter_position_symbol.Remove(Symbol);
                    }
                }
                Func.SendMessage(this, MessageType.INFOMATION, null, "OrderManager_FilterPositionSymbol");
            }
        }

        public string CallPut
        {
            get
            {
                return _CallPut;
            }
            set
            {
                if (_CallPut == value)
                {
                    return;
                }
                _CallPut = value;
                Notify("CallPut");
            }
        }

        /// <summary>
        /// A new expiry reruns UpdateExerciseVisibility, which also refreshes LeftDay for option
        /// symbols.
        /// </summary>
        public string EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                if (_EndDate == value)
                {
                    return;
                }
                _EndDate = value;
                Notify("EndDate");

                UpdateExerciseVisibility();
            }
        }

        public string HV20
        {
            get
            {
                return _HV20;
            }
            set
            {
                if (_HV20 == value)
                {
                    return;
                }
                _HV20 = value;
                Notify("HV20");
            }
        }

        public string IV
        {
            get
            {
                return _IV;
            }
            set
            {
                if (_IV == value)
                {
                    return;
                }
                _IV = value;
                Notify("IV");
                Notify("Sort_IV");
            }
        }
        /// <summary>
        /// Parses IV for sorting after removing '%'.
        /// </summary>
        public decimal Sort_IV
        {
            get
            {
                decimal IV = 0;
                decimal.TryParse(this.IV == null ? "" : this.IV.Replace("%", ""), out IV);
                return IV;
            }
            set
            {
            }
        }

        public string BIV
        {
            get
            {
                return _BIV;
            }
            set
            {
                if (_BIV == value)
                {
                    return;
                }
                _BIV = value;
                Notify("BIV");
            }
        }

        public string SIV
        {
            get
            {
                return _SIV;
            }
            set
            {
                if (_SIV == value)
                {
                    return;
                }
                _SIV = value;
                Notify("SIV");
            }
        }

        public string PIV
        {
            get
            {
                return _PIV;
            }
            set
            {
                if (_PIV == value)
                {
                    return;
                }
                _PIV = value;
                Notify("PIV");
            }
        }

        /// <summary>
        /// Setting DeltaLong to Int64.MinValue makes QtyDelta show '-'; its default of 0 does not.
        /// </summary>
        public Int64 DeltaLong
        {
            get
            {
                return _DeltaLong;
            }
            set
            {
                if (_DeltaLong == value)
                {
                    return;
                }
                _DeltaLong = value;
                Notify("DeltaLong");
            }
        }

        public Int64 GammaLong
        {
            get
            {
                return _GammaLong;
            }
            set
            {
                if (_GammaLong == value)
                {
                    return;
                }
                _GammaLong = value;
                Notify("GammaLong");
            }
        }

        public Int64 ThetaLong
        {
            get
            {
                return _ThetaLong;
            }
            set
            {
                if (_ThetaLong == value)
                {
                    return;
                }
                _ThetaLong = value;
                Notify("ThetaLong");
            }
        }

        public Int64 VegaLong
        {
            get
            {
                return _VegaLong;
            }
            set
            {
                if (_VegaLong == value)
                {
                    return;
                }
                _VegaLong = value;
                Notify("VegaLong");
            }
        }

        /// <summary>
        /// Delta feeds DeltaAbs and QtyDelta, so their text and sort forms are notified as well.
        /// </summary>
        public string Delta
        {
            get
            {
                return _Delta;
            }
            set
            {
                if (_Delta == value)
                {
                    return;
                }
                _Delta = value;
                Notify("Delta");
                Notify("Sort_Delta");
                Notify("DeltaAbs");
                Notify("Sort_DeltaAbs");

                Notify("QtyDelta");
                Notify("Sort_QtyDelta");
            }
        }

        /// <summary>
        /// Parse-or-zero sort value for the per-unit delta.
        /// </summary>
        public decimal Sort_Delta
        {
            get
            {
                decimal sortDelta = 0;
                decimal.TryParse(this.Delta == null ? "" : this.Delta.Replace("%", ""), out sortDelta);
                return sortDelta;
            }
            set
            {
            }
        }

        public string Gamma
        {
            get
            {
                return _Gamma;
            }
            set
            {
                if (_Gamma == value)
                {
                    return;
                }
                _Gamma = value;
                Notify("Gamma");
                Notify("Sort_Gamma");

                Notify("QtyGamma");
                Notify("Sort_QtyGamma");
            }
        }

        public decimal Sort_Gamma
        {
            get
            {
                decimal sortGamma = 0;
                decimal.TryParse(this.Gamma == null ? "" : this.Gamma.Replace("%", ""), out sortGamma);
                return sortGamma;
            }
            set
            {
            }
        }

        public string Theta
        {
            get
            {
                return _Theta;
            }
            set
            {
                if (_Theta == value)
                {
                    return;
                }
                _Theta = value;
                Notify("Theta");
                Notify("Sort_Theta");

                Notify("QtyTheta");
                Notify("Sort_QtyTheta");
            }
        }

        public decimal Sort_Theta
        {
            get
            {
                decimal sortTheta = 0;
                decimal.TryParse(this.Theta == null ? "" : this.Theta.Replace("%", ""), out sortTheta);
                return sortTheta;
            }
            set
            {
            }
        }

        public string Vega
        {
            get
            {
                return _Vega;
            }
            set
            {
                if (_Vega == value)
                {
                    return;
                }
                _Vega = value;
                Notify("Vega");
                Notify("Sort_Vega");

                Notify("QtyVega");
                Notify("Sort_QtyVega");
            }
        }

        public decimal Sort_Vega
        {
            get
            {
                decimal sortVega = 0;
                decimal.TryParse(this.Vega == null ? "" : this.Vega.Replace("%", ""), out sortVega);
                return sortVega;
            }
            set
            {
            }
        }

        /// <summary>
        /// Position delta is the per-unit Delta times Qty, with Qty negated when SumShortQty
        /// exceeds SumLongQty, formatted with Common.frac_Delta decimals. Example: Delta '0.45',
        /// Qty 3, a net short row and frac_Delta 2 give '-1.35'. Symbols starting 'TC.F.' show only
        /// the signed quantity. A Delta that does not parse counts as 0.
        /// </summary>
        public string QtyDelta
        {
            get
            {
                if (this.DeltaLong == Int64.MinValue)
                {
                    return "-";
                }

                int innerqry = Qty;
                if (this.SumShortQty > this.SumLongQty)
                {
                    innerqry = -innerqry;
                }

                decimal delta = 0;
                decimal.TryParse(this.Delta, out delta);
                string str = string.Format("{0:F" + Common.frac_Delta + "}", delta * innerqry);
                if (Symbol.StartsWith("TC.F."))
                {
                    str = string.Format("{0:F" + Common.frac_Delta + "}", innerqry);
                }
                return str;
            }
            set
            {
            }
        }

        public decimal Sort_QtyDelta
        {
            get
            {
                decimal qty = 0;
                decimal.TryParse(this.Delta == null ? "" : this.QtyDelta.Replace("%", ""), out qty);
                return qty;
            }
            set
            {
            }
        }

        /// <summary>
        /// Same signed-quantity rule as QtyDelta, using Gamma and Common.frac_Gamma decimals, with
        /// no futures case. Example: Gamma '0.02', Qty 10, a net long row and two decimals give
        /// '0.20'.
        /// </summary>
        public string QtyGamma
        {
            get
            {
                if (this.GammaLong == Int64.MinValue)
                {
                    return "-";
                }

                int innerqry = Qty;
                if (this.SumShortQty > this.SumLongQty)
                {
                    innerqry = -innerqry;
                }

                decimal greek = 0;
                decimal.TryParse(this.Gamma, out greek);
                string str = string.Format("{0:F" + Common.frac_Gamma + "}", greek * innerqry);



                return str;
            }
            set
            {
            }
        }

        public decimal Sort_QtyGamma
        {
            get
            {
                decimal qty = 0;
                decimal.TryParse(this.QtyGamma == null ? "" : this.QtyGamma.Replace("%", ""), out qty);
                return qty;
            }
            set
            {
            }
        }

        /// <summary>
        /// Theta version of the same signed-quantity rule, formatted with Common.frac_Theta
        /// decimals.
        /// </summary>
        public string QtyTheta
        {
            get
            {
                if (this.ThetaLong == Int64.MinValue)
                {
                    return "-";
                }

                int innerqry = Qty;
                if (this.SumShortQty > this.SumLongQty)
                {
                    innerqry = -innerqry;
                }

                decimal greek = 0;
                decimal.TryParse(this.Theta, out greek);
                string str = string.Format("{0:F" + Common.frac_Theta + "}", greek * innerqry);



                return str;
            }
            set
            {
            }
        }

        public decimal Sort_QtyTheta
        {
            get
            {
                decimal qty = 0;
                decimal.TryParse(this.QtyTheta == null ? "" : this.QtyTheta.Replace("%", ""), out qty);
                return qty;
            }
            set
            {
            }
        }

        /// <summary>
        /// Vega version of the same rule, formatted with Common.frac_Vega decimals.
        /// </summary>
        public string QtyVega
        {
            get
            {
                if (this.VegaLong == Int64.MinValue)
                {
                    return "-";
                }

                int innerqry = Qty;
                if (this.SumShortQty > this.SumLongQty)
                {
                    innerqry = -innerqry;
                }

                decimal greek = 0;
                decimal.TryParse(this.Vega, out greek);
                string str = string.Format("{0:F" + Common.frac_Vega + "}", greek * innerqry);



                return str;
            }
            set
            {
            }
        }

        public decimal Sort_QtyVega
        {
            get
            {
                decimal qty = 0;
                decimal.TryParse(this.QtyVega == null ? "" : this.QtyVega.Replace("%", ""), out qty);
                return qty;
            }
            set
            {
            }
        }

        /// <summary>
        /// Absolute Delta as text, so '-0.45' gives '0.45'; text that does not parse gives '0'.
        /// </summary>
        public string DeltaAbs
        {
            get
            {
                decimal delta = 0;
                decimal.TryParse(this.Delta, out delta);
                return Math.Abs(delta).ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// Parse-or-zero sort value for DeltaAbs.
        /// </summary>
        public decimal Sort_DeltaAbs
        {
            get
            {
                decimal deltaAbs = 0;
                decimal.TryParse(this.DeltaAbs == null ? "" : this.DeltaAbs.Replace("%", ""), out deltaAbs);
                return deltaAbs;
            }
            set
            {
            }
        }

        public string Rho
        {
            get
            {
                return _Rho;
            }
            set
            {
                if (_Rho == value)
                {
                    return;
                }
                _Rho = value;
                Notify("Rho");
                Notify("Sort_Rho");
            }
        }

        public decimal Sort_Rho
        {
            get
            {
                decimal rho = 0;
                decimal.TryParse(this.Rho == null ? "" : this.Rho.Replace("%", ""), out rho);
                return rho;
            }
            set
            {
            }
        }

        public int BidVolume
        {
            get
            {
                return _BidVolume;
            }
            set
            {
                if (_BidVolume == value)
                {
                    return;
                }
                _BidVolume = value;
                Notify("BidVolume");
            }
        }

        public int AskVolume
        {
            get
            {
                return _AskVolume;
            }
            set
            {
                if (_AskVolume == value)
                {
                    return;
                }
                _AskVolume = value;
                Notify("AskVolume");
            }
        }

        /// <summary>
        /// The strike feeds the exercise markers, InOutValue and ExerciseValue, so all three rerun.
        /// </summary>
        public string StrikePrice
        {
            get
            {
                return _StrikePrice;
            }
            set
            {
                if (_StrikePrice == value)
                {
                    return;
                }
                _StrikePrice = value;
                Notify("StrikePrice");
                Notify("Sort_StrikePrice");

                UpdateExerciseVisibility();
                UpdateInOutValue();

                CalcExerciseValue();
            }
        }

        public decimal Sort_StrikePrice
        {
            get
            {
                decimal strikePrice = 0;
                decimal.TryParse(this.StrikePrice == null ? "" : this.StrikePrice.Replace("%", ""), out strikePrice);
                return strikePrice;
            }
            set
            {
            }
        }

        public string Month
        {
            get
            {
                return _Month;
            }
            set
            {
                if (_Month == value)
                {
                    return;
                }
                _Month = value;
                Notify("Month");
            }
        }

        public string PLMark
        {
            get
            {
                return _PLMark;
            }
            set
            {
                if (_PLMark == value)
                {
                    return;
                }
                _PLMark = value;
                Notify("PLMark");
            }
        }

        public string PLTrading
        {
            get
            {
                return _PLTrading;
            }
            set
            {
                if (_PLTrading == value)
                {
                    return;
                }
                _PLTrading = value;
                Notify("PLTrading");
            }
        }

        public string MarksChg
        {
            get
            {
                return _MarksChg;
            }
            set
            {
                if (_MarksChg == value)
                {
                    return;
                }
                _MarksChg = value;
                Notify("MarksChg");
            }
        }

        public string MarksMargin
        {
            get
            {
                return _MarksMargin;
            }
            set
            {
                if (_MarksMargin == value)
                {
                    return;
                }
                _MarksMargin = value;
                Notify("MarksMargin");
            }
        }

        public string IVChg
        {
            get
            {
                return _IVChg;
            }
            set
            {
                if (_IVChg == value)
                {
                    return;
                }
                _IVChg = value;
                Notify("IVChg");
            }
        }

        public string SL
        {
            get
            {
                return _SL;
            }
            set
            {
                if (_SL == value)
                {
                    return;
                }
                _SL = value;
                Notify("SL");
            }
        }

        public string TP
        {
            get
            {
                return _TP;
            }
            set
            {
                if (_TP == value)
                {
                    return;
                }
                _TP = value;
                Notify("TP");
            }
        }

        public string CurrencyToClient
        {
            get
            {
                return _CurrencyToClient;
            }
            set
            {
                if (_CurrencyToClient == value)
                {
                    return;
                }
                _CurrencyToClient = value;
                Notify("CurrencyToClient");
            }
        }

        /// <summary>
        /// After notifying, expanding or collapsing a row broadcasts 'OrderManager_SetFilter' with
        /// an empty payload.
        /// </summary>
        public bool IsExpand
        {
            get
            {
                return _IsExpand;
            }
            set
            {
                if (_IsExpand == value)
                {
                    return;
                }
                _IsExpand = value;
                Notify("IsExpand");

                Func.SendMessage(this, MessageType.INFOMATION, "", "OrderManager_SetFilter");
            }
        }

        public bool IsDetail
        {
            get
            {
                return _IsDetail;
            }
            set
            {
                if (_IsDetail == value)
                {
                    return;
                }
                _IsDetail = value;
                Notify("IsDetail");
            }
        }

        /// <summary>
        /// Changing StrategyNo does not refresh Strategy; the name is resolved only in the
        /// constructor.
        /// </summary>
        public string StrategyNo
        {
            get
            {
                return _StrategyNo;
            }
            set
            {
                if (_StrategyNo == value)
                {
                    return;
                }
                _StrategyNo = value;
                Notify("StrategyNo");
            }
        }

        public string Strategy
        {
            get
            {
                return _Strategy;
            }
            set
            {
                if (_Strategy == value)
                {
                    return;
                }
                _Strategy = value;
                Notify("Strategy");
            }
        }

        public int GroupQty
        {
            get
            {
                return _GroupQty;
            }
            set
            {
                if (_GroupQty == value)
                {
                    return;
                }
                _GroupQty = value;
                Notify("GroupQty");
            }
        }

        public string UID
        {
            get
            {
                return _UID;
            }
            set
            {
                if (_UID == value)
                {
                    return;
                }
                _UID = value;
                Notify("UID");
            }
        }

        public string GroupPrice
        {
            get
            {
                return _GroupPrice;
            }
            set
            {
                if (_GroupPrice == value)
                {
                    return;
                }
                _GroupPrice = value;
                Notify("GroupPrice");
            }
        }


        /// <summary>
        /// Visible for summary rows and Hidden for detail rows, set by the constructor from
        /// isdetail.
        /// </summary>
        Visibility _ExpanderVisibility;
        public Visibility ExpanderVisibility
        {
            get
            {
                return _ExpanderVisibility;
            }
            set
            {
                if (_ExpanderVisibility == value)
                {
                    return;
                }
                _ExpanderVisibility = value;
                Notify("ExpanderVisibility");
            }
        }

        /// <summary>
        /// UpdateExerciseVisibility sets the four exercise markers together. Markers 1 and 2 cover
        /// the in-value case and markers 3 and 4 the other case; in each pair the first is used
        /// when SumLongQty is positive. ExerciseStatus summarizes them.
        /// </summary>
        Visibility _ExerciseVisibility1;
        public Visibility ExerciseVisibility1
        {
            get
            {
                return _ExerciseVisibility1;
            }
            set
            {
                if (_ExerciseVisibility1 == value)
                {
                    return;
                }
                _ExerciseVisibility1 = value;
                Notify("ExerciseVisibility1");
            }
        }

        Visibility _ExerciseVisibility2;
        public Visibility ExerciseVisibility2
        {
            get
            {
                return _ExerciseVisibility2;
            }
            set
            {
                if (_ExerciseVisibility2 == value)
                {
                    return;
                }
                _ExerciseVisibility2 = value;
                Notify("ExerciseVisibility2");
            }
        }

        Visibility _ExerciseVisibility3;
        public Visibility ExerciseVisibility3
        {
            get
            {
                return _ExerciseVisibility3;
            }
            set
            {
                if (_ExerciseVisibility3 == value)
                {
                    return;
                }
                _ExerciseVisibility3 = value;
                Notify("ExerciseVisibility3");
            }
        }

        Visibility _ExerciseVisibility4;
        public Visibility ExerciseVisibility4
        {
            get
            {
                return _ExerciseVisibility4;
            }
            set
            {
                if (_ExerciseVisibility4 == value)
                {
                    return;
                }
                _ExerciseVisibility4 = value;
                Notify("ExerciseVisibility4");
            }
        }


        /// <summary>
        /// Visible when 0 to 6 days remain to EndDate on an option symbol.
        /// </summary>
        Visibility _TimeCloseVisibility;
        public Visibility TimeCloseVisibility
        {
            get
            {
                return _TimeCloseVisibility;
            }
            set
            {
                if (_TimeCloseVisibility == value)
                {
                    return;
                }
                _TimeCloseVisibility = value;
                Notify("TimeCloseVisibility");
            }
        }

        string _Security;
        public string Security
        {
            get
            {
                return _Security;
            }
            set
            {
                if (_Security == value)
                {
                    return;
                }
                _Security = value;
                Notify("Security");
            }
        }

        string _SecurityName;
        public string SecurityName
        {
            get
            {
                return _SecurityName;
            }
            set
            {
                if (_SecurityName == value)
                {
                    return;
                }
                _SecurityName = value;
                Notify("SecurityName");
            }
        }

        /// <summary>
        /// Days from today to EndDate; negative once the date has passed.
        /// </summary>
        int _LeftDay;
        public int LeftDay
        {
            get
            {
                return _LeftDay;
            }
            set
            {
                if (_LeftDay == value)
                {
                    return;
                }
                _LeftDay = value;
                Notify("LeftDay");
            }
        }

        /// <summary>
        /// Localized label followed by the day count; writes are ignored.
        /// </summary>
        public string LeftDayString
        {
            get
            {
                return string.Format("{0}{1}", Func.GetResource("PositionReport.k46", "Left Day: "), this._LeftDay);
            }
            set
            {
            }
        }

        /// <summary>
        /// Changing the frozen size changes AvailableAmount, so that is notified, and the button
        /// state is refreshed.
        /// </summary>
        int _FrozenAmount;
        public int FrozenAmount
        {
            get
            {
                return _FrozenAmount;
            }
            set
            {
                if (_FrozenAmount == value)
                {
                    return;
                }
                _FrozenAmount = value;
                Notify("FrozenAmount");

                Notify("AvailableAmount");
                SetBtnEnable();
            }
        }

        int _AvailableAmount;
        /// <summary>
        /// Recomputed on every read from Qty and FrozenAmount, then negated for a net short row.
        /// The backing field only caches the last result, and writes are ignored. Example: Qty 8,
        /// FrozenAmount 2, short 8 and long 0 give -6.
        /// </summary>
        public int AvailableAmount
        {
            get
            {
                _AvailableAmount = Math.Abs(this.Qty) - Math.Abs(this._FrozenAmount);

                if (this.SumLongQty < this.SumShortQty)
                {
                    _AvailableAmount = -(_AvailableAmount);
                }

                return _AvailableAmount;
            }
            set
            {
            }
        }

        int _LongFrozen;
        public int LongFrozen
        {
            get
            {
                return _LongFrozen;
            }
            set
            {
                if (_LongFrozen == value)
                {
                    return;
                }
                _LongFrozen = value;
                Notify("LongFrozen");
            }
        }

        int _ShortFrozen;
        public int ShortFrozen
        {
            get
            {
                return _ShortFrozen;
            }
            set
            {
                if (_ShortFrozen == value)
                {
                    return;
                }
                _ShortFrozen = value;
                Notify("ShortFrozen");
            }
        }

        /// <summary>
        /// Only the string form is notified when this amount changes.
        /// </summary>
        decimal _LongFrozenAmount;
        public decimal LongFrozenAmount
        {
            get
            {
                return _LongFrozenAmount;
            }
            set
            {
                if (_LongFrozenAmount == value)
                {
                    return;
                }
                _LongFrozenAmount = value;
                Notify("LongFrozenAmountString");
            }
        }

        public string LongFrozenAmountString
        {
            get
            {
                return DecimalConverttoString(_LongFrozenAmount);

            }
            set
            {
            }
        }

        decimal _ShortFrozenAmount;
        public decimal ShortFrozenAmount
        {
            get
            {
                return _ShortFrozenAmount;
            }
            set
            {
                if (_ShortFrozenAmount == value)
                {
                    return;
                }
                _ShortFrozenAmount = value;
                Notify("ShortFrozenAmountString");
            }
        }

        public string ShortFrozenAmountString
        {
            get
            {
                return DecimalConverttoString(_ShortFrozenAmount);

            }
            set
            {
            }
        }

        int _OpenVolume;
        public int OpenVolume
        {
            get
            {
                return _OpenVolume;
            }
            set
            {
                if (_OpenVolume == value)
                {
                    return;
                }
                _OpenVolume = value;
                Notify("OpenVolume");
            }
        }

        int _CloseVolume;
        public int CloseVolume
        {
            get
            {
                return _CloseVolume;
            }
            set
            {
                if (_CloseVolume == value)
                {
                    return;
                }
                _CloseVolume = value;
                Notify("CloseVolume");
            }
        }

        decimal _OpenAmount;
        public decimal OpenAmount
        {
            get
            {
                return _OpenAmount;
            }
            set
            {
                if (_OpenAmount == value)
                {
                    return;
                }
                _OpenAmount = value;
                Notify("OpenAmountString");
            }
        }

        public string OpenAmountString
        {
            get
            {
                return DecimalConverttoString(_OpenAmount);
            }
        }

        decimal _CloseAmount;
        public decimal CloseAmount
        {
            get
            {
                return _CloseAmount;
            }
            set
            {
                if (_CloseAmount == value)
                {
                    return;
                }
                _CloseAmount = value;
                Notify("CloseAmountString");
            }
        }

        public string CloseAmountString
        {
            get
            {
                return DecimalConverttoString(_CloseAmount);

            }
        }

        decimal _OpenCost;
        /// <summary>
        /// Open cost is the base for OpenPLPercent, which is rebuilt here as in the OpenPL setter.
        /// ColorOpenCost takes the sign of PositionCost, not OpenCost, and only when OpenPrice is
        /// not negative; a zero cost leaves the color unchanged. OpenCostString is notified last.
        /// </summary>
        public decimal OpenCost
        {
            get
            {
                return _OpenCost;
            }
            set
            {
                if (_OpenCost == value)
                {
                    return;
                }
                _OpenCost = value;


                decimal dc = this.OpenCost == long.MinValue ? 0 : this.OpenCost;
                if (dc == decimal.Zero)
                {
                    OpenPLPercent = "-";
                }
                else
                {
                    if (_OpenPL == long.MinValue)
                    {
                        OpenPLPercent = "-";
                    }
                    else
                    {
                        OpenPLPercent = string.Format("{0:F2}%", _OpenPL / Math.Abs(dc) * 100);
                    }
                }



                if (this.OpenPrice >= 0)
                {
                    decimal tmpPC = this.PositionCost == long.MinValue ? 0 : this.PositionCost;
                    if (tmpPC > decimal.Zero)
                    {
                        this.ColorOpenCost = 1;
                    }
                    else if (tmpPC < decimal.Zero)
                    {
                        this.ColorOpenCost = 2;
                    }
                }
                Notify("OpenCostString");
            }
        }

        public string OpenCostString
        {
            get
            {
                return DecimalConverttoString(_OpenCost);

            }
        }

        /// <summary>
        /// Only the string form is notified when this profit changes.
        /// </summary>
        decimal _CloseProfitByDate;
        public decimal CloseProfitByDate
        {
            get
            {
                return _CloseProfitByDate;
            }
            set
            {
                if (_CloseProfitByDate == value)
                {
                    return;
                }
                _CloseProfitByDate = value;
                Notify("CloseProfitByDateString");
            }
        }

        public string CloseProfitByDateString
        {
            get
            {
                return DecimalConverttoString(_CloseProfitByDate);

            }
        }

        decimal _CloseProfitByTrade;
        public decimal CloseProfitByTrade
        {
            get
            {
                return _CloseProfitByTrade;
            }
            set
            {
                if (_CloseProfitByTrade == value)
                {
                    return;
                }
                _CloseProfitByTrade = value;
                Notify("CloseProfitByTradeString");
            }
        }

        public string CloseProfitByTradeString
        {
            get
            {
                return DecimalConverttoString(_CloseProfitByTrade);

            }
        }

        decimal _PreMargin;
        public decimal PreMargin
        {
            get
            {
                return _PreMargin;
            }
            set
            {
                if (_PreMargin == value)
                {
                    return;
                }
                _PreMargin = value;
                Notify("PreMarginString");
            }
        }

        public string PreMarginString
        {
            get
            {
                return DecimalConverttoString(_PreMargin);
            }
        }

        decimal _FrozenCash;
        public decimal FrozenCash
        {
            get
            {
                return _FrozenCash;
            }
            set
            {
                if (_FrozenCash == value)
                {
                    return;
                }
                _FrozenCash = value;
                Notify("FrozenCashString");
            }
        }

        public string FrozenCashString
        {
            get
            {
                return DecimalConverttoString(_FrozenCash);
            }
        }

        decimal _CashIn;
        public decimal CashIn
        {
            get
            {
                return _CashIn;
            }
            set
            {
                if (_CashIn == value)
                {
                    return;
                }
                _CashIn = value;
                Notify("CashInString");
            }
        }

        public string CashInString
        {
            get
            {
                return DecimalConverttoString(_CashIn);
            }
        }

        int _StrikeFrozen;
        public int StrikeFrozen
        {
            get
            {
                return _StrikeFrozen;
            }
            set
            {
                if (_StrikeFrozen == value)
                {
                    return;
                }
                _StrikeFrozen = value;
                Notify("StrikeFrozen");
            }
        }

        decimal _StrikeFrozenAmount;
        public decimal StrikeFrozenAmount
        {
            get
            {
                return _StrikeFrozenAmount;
            }
            set
            {
                if (_StrikeFrozenAmount == value)
                {
                    return;
                }
                _StrikeFrozenAmount = value;
                Notify("StrikeFrozenAmountString");
            }
        }

        public string StrikeFrozenAmountString
        {
            get
            {
                return DecimalConverttoString(_StrikeFrozenAmount);
            }
        }

        int _AbandonFrozen;
        public int AbandonFrozen
        {
            get
            {
                return _AbandonFrozen;
            }
            set
            {
                if (_AbandonFrozen == value)
                {
                    return;
                }
                _AbandonFrozen = value;
                Notify("AbandonFrozen");
            }
        }

        int _CombLongPosition;
        public int CombLongPosition
        {
            get
            {
                return _CombLongPosition;
            }
            set
            {
                if (_CombLongPosition == value)
                {
                    return;
                }

                _CombLongPosition = value;
                Notify("CombLongPosition");
                Notify("CombLongPositionString");
            }
        }

        int _CombShortPosition;
        public int CombShortPosition
        {
            get
            {
                return _CombShortPosition;
            }
            set
            {
                if (_CombShortPosition == value)
                {
                    return;
                }

                _CombShortPosition = value;
                Notify("CombShortPosition");
                Notify("CombShortPositionString");
            }
        }

        /// <summary>
        /// int.MinValue is the "no value" marker for the combined counts and shows as '-'.
        /// </summary>
        public string CombLongPositionString
        {
            get
            {
                if (this.CombLongPosition != int.MinValue)
                {
                    return this.CombLongPosition.ToString();
                }
                else
                {
                    return "-";
                }

            }
            set
            {

            }
        }

        public string CombShortPositionString
        {
            get
            {
                if (this.CombShortPosition != int.MinValue)
                {
                    return this.CombShortPosition.ToString();
                }
                else
                {
                    return "-";
                }

            }
            set
            {

            }
        }
        int _CombLongFrozen;
        public int CombLongFrozen
        {
            get
            {
                return _CombLongFrozen;
            }
            set
            {
                if (_CombLongFrozen == value)
                {
                    return;
                }
                _CombLongFrozen = value;
                Notify("CombLongFrozen");
                Notify("CombLongFrozenString");
            }
        }

        int _CombShortFrozen;
        public int CombShortFrozen
        {
            get
            {
                return _CombShortFrozen;
            }
            set
            {
                if (_CombShortFrozen == value)
                {
                    return;
                }
                _CombShortFrozen = value;
                Notify("CombShortFrozen");
                Notify("CombShortFrozenString");
            }
        }

        /// <summary>
        /// The same int.MinValue rule applies to combined frozen counts.
        /// </summary>
        public string CombLongFrozenString
        {
            get
            {
                if (this.CombLongFrozen != int.MinValue)
                {
                    return this.CombLongFrozen.ToString();
                }
                else
                {
                    return "-";
                }
            }
            set
            {

            }
        }

        public string CombShortFrozenString
        {
            get
            {
                if (this.CombShortFrozen != int.MinValue)
                {
                    return this.CombShortFrozen.ToString();
                }
                else
                {
                    return "-";
                }
            }
            set
            {

            }
        }

        int _Covered;
        public int Covered
        {
            get
            {
                return _Covered;
            }
            set
            {
                if (_Covered == value)
                {
                    return;
                }
                _Covered = value;
                Notify("Covered");
            }
        }

        int _TodayLongQty;
        public int TodayLongQty
        {
            get
            {
                return _TodayLongQty;
            }
            set
            {
                if (_TodayLongQty == value)
                {
                    return;
                }
                _TodayLongQty = value;
                Notify("TodayLongQty");
            }
        }

        int _TodayShortQty;
        public int TodayShortQty
        {
            get
            {
                return _TodayShortQty;
            }
            set
            {
                if (_TodayShortQty == value)
                {
                    return;
                }
                _TodayShortQty = value;
                Notify("TodayShortQty");
            }
        }

        int _YdLongQty;
        public int YdLongQty
        {
            get
            {
                return _YdLongQty;
            }
            set
            {
                if (_YdLongQty == value)
                {
                    return;
                }
                _YdLongQty = value;
                Notify("YdLongQty");
            }
        }

        int _YdShortQty;
        public int YdShortQty
        {
            get
            {
                return _YdShortQty;
            }
            set
            {
                if (_YdShortQty == value)
                {
                    return;
                }
                _YdShortQty = value;
                Notify("YdShortQty");
            }
        }

        long _LongAvgPrice;
        public long LongAvgPrice
        {
            get
            {
                return _LongAvgPrice;
            }
            set
            {
                if (_LongAvgPrice == value)
                {
                    return;
                }
                _LongAvgPrice = value;
                Notify("LongAvgPrice");
                Notify("LongAvgPriceString");
            }
        }

        /// <summary>
        /// Same tick-size based formatting as AvgPriceString, applied to the long average price.
        /// </summary>
        public string LongAvgPriceString
        {
            get
            {
                string str = "";
                string s1 = this.Symbol;
                Util.InstrumentInfo pinfo = Util.GetInstrumentInfo(s1);
                int icount = -1;
                decimal tickSize = 0;
                if (decimal.TryParse(pinfo.TickSize, out tickSize))
                {
                    string tickSize2 = tickSize.ToString();
                    if (tickSize2.IndexOf('.') > 0)
                    {
                        icount = tickSize2.Length - tickSize2.IndexOf('.') - 1;
                    }
                    else
                    {
                        icount = 0;
                    }
                    str = this.LongAvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay2(s1, this.LongAvgPrice, true, icount + Common.ShowDigitLength);
                }
                else
                {
                    str = this.LongAvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay(s1, this.LongAvgPrice);
                }



                return str;
            }
            set
            {
            }
        }

        long _ShortAvgPrice;
        public long ShortAvgPrice
        {
            get
            {
                return _ShortAvgPrice;
            }
            set
            {
                if (_ShortAvgPrice == value)
                {
                    return;
                }
                _ShortAvgPrice = value;
                Notify("ShortAvgPrice");
                Notify("ShortAvgPriceString");
            }
        }

        /// <summary>
        /// Same formatting applied to the short average price.
        /// </summary>
        public string ShortAvgPriceString
        {
            get
            {
                string str = "";
                string s1 = this.Symbol;
                Util.InstrumentInfo pinfo = Util.GetInstrumentInfo(s1);
                int icount = -1;
                decimal tickSize = 0;
                if (decimal.TryParse(pinfo.TickSize, out tickSize))
                {
                    string tickSize2 = tickSize.ToString();
                    if (tickSize2.IndexOf('.') > 0)
                    {
                        icount = tickSize2.Length - tickSize2.IndexOf('.') - 1;
                    }
                    else
                    {
                        icount = 0;
                    }
                    str = this.ShortAvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay2(s1, this.ShortAvgPrice, true, icount + Common.ShowDigitLength);
                }
                else
                {
                    str = this.ShortAvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay(s1, this.ShortAvgPrice);
                }


                return str;
            }
            set
            {
            }
        }

        public long TdBuyAvgPrice
        {
            get
            {
                return _TdBuyAvgPrice;
            }
            set
            {
                if (_TdBuyAvgPrice == value)
                {
                    return;
                }
                _TdBuyAvgPrice = value;
                Notify("TdBuyAvgPrice");
                Notify("TdBuyAvgPriceString");
            }
        }

        /// <summary>
        /// Same formatting applied to today's buy average price.
        /// </summary>
        public string TdBuyAvgPriceString
        {
            get
            {
                string str = "";
                string s1 = this.Symbol;
                Util.InstrumentInfo pinfo = Util.GetInstrumentInfo(s1);
                int icount = -1;
                decimal tickSize = 0;
                if (decimal.TryParse(pinfo.TickSize, out tickSize))
                {
                    string tickSize2 = tickSize.ToString();
                    if (tickSize2.IndexOf('.') > 0)
                    {
                        icount = tickSize2.Length - tickSize2.IndexOf('.') - 1;
                    }
                    else
                    {
                        icount = 0;
                    }
                    str = this.TdBuyAvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay2(s1, this.TdBuyAvgPrice, true, icount + Common.ShowDigitLength);
                }
                else
                {
                    str = this.TdBuyAvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay(s1, this.TdBuyAvgPrice);
                }


                return str;
            }
            set
            {
            }
        }

        public long TdSellAvgPrice
        {
            get
            {
                return _TdSellAvgPrice;
            }
            set
            {
                if (_TdSellAvgPrice == value)
                {
                    return;
                }
                _TdSellAvgPrice = value;
                Notify("TdSellAvgPrice");
                Notify("TdSellAvgPriceString");
            }
        }

        /// <summary>
        /// Same formatting applied to today's sell average price.
        /// </summary>
        public string TdSellAvgPriceString
        {
            get
            {
                string str = "";
                string s1 = this.Symbol;
                Util.InstrumentInfo pinfo = Util.GetInstrumentInfo(s1);
                int icount = -1;
                decimal tickSize = 0;
                if (decimal.TryParse(pinfo.TickSize, out tickSize))
                {
                    string tickSize2 = tickSize.ToString();
                    if (tickSize2.IndexOf('.') > 0)
                    {
                        icount = tickSize2.Length - tickSize2.IndexOf('.') - 1;
                    }
                    else
                    {
                        icount = 0;
                    }
                    str = this.TdSellAvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay2(s1, this.TdSellAvgPrice, true, icount + Common.ShowDigitLength);
                }
                else
                {
                    str = this.TdSellAvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay(s1, this.TdSellAvgPrice);
                }


                return str;
            }
            set
            {
            }
        }

        int _WorkingLong;
        public int WorkingLong
        {
            get
            {
                return _WorkingLong;
            }
            set
            {
                if (_WorkingLong == value)
                {
                    return;
                }
                _WorkingLong = value;
                Notify("WorkingLong");
            }
        }

        int _WorkingShort;
        public int WorkingShort
        {
            get
            {
                return _WorkingShort;
            }
            set
            {
                if (_WorkingShort == value)
                {
                    return;
                }
                _WorkingShort = value;
                Notify("WorkingShort");
            }
        }

        string _Time;
        public string Time
        {
            get
            {
                return _Time;
            }
            set
            {
                if (_Time == value)
                {
                    return;
                }
                _Time = value;
                Notify("Time");
            }
        }

        string _Exchange;
        public string Exchange
        {
            get
            {
                return _Exchange;
            }
            set
            {
                if (_Exchange == value)
                {
                    return;
                }
                _Exchange = value;
                Notify("Exchange");
            }
        }



        /// <summary>
        /// Built by the constructor from the symbol's second to fourth segments.
        /// </summary>
        string _ProductType;
        public string ProductType
        {
            get
            {
                return _ProductType;
            }
            set
            {
                if (_ProductType == value)
                {
                    return;
                }

                _ProductType = value;
                Notify("ProductType");
            }
        }

        string _SpreadType;
        public string SpreadType
        {
            get
            {
                return _SpreadType;
            }
            set
            {
                if (_SpreadType == value)
                {
                    return;
                }
                _SpreadType = value;
                Notify("SpreadType");
            }
        }

        string _SpreadTypeString;
        public string SpreadTypeString
        {
            get
            {
                return _SpreadTypeString;
            }
            set
            {
                if (_SpreadTypeString == value)
                {
                    return;
                }
                _SpreadTypeString = value;
                Notify("SpreadTypeString");
            }
        }

        /// <summary>
        /// Signed distance between the future price and the strike, set by UpdateInOutValue.
        /// </summary>
        decimal _InOutValue;
        public decimal InOutValue
        {
            get
            {
                return _InOutValue;
            }
            set
            {
                if (_InOutValue == value)
                {
                    return;
                }
                _InOutValue = value;
                Notify("InOutValue");
                Notify("InOutValueString");
            }
        }

        public string InOutValueString
        {
            get
            {
                return DecimalConverttoString(InOutValue);
            }
            set
            {

            }
        }

        int _LongSelfCloseVolume;
        public int LongSelfCloseVolume
        {
            get
            {
                return _LongSelfCloseVolume;
            }
            set
            {
                if (_LongSelfCloseVolume == value)
                {
                    return;
                }
                _LongSelfCloseVolume = value;
                Notify("LongSelfCloseVolume");
            }
        }

        int _ShortSelfCloseVolume;
        public int ShortSelfCloseVolume
        {
            get
            {
                return _ShortSelfCloseVolume;
            }
            set
            {
                if (_ShortSelfCloseVolume == value)
                {
                    return;
                }
                _ShortSelfCloseVolume = value;
                Notify("ShortSelfCloseVolume");
            }
        }

        public string SetPRIADJ
        {
            get
            {
                return _SetPRIADJ;
            }
            set
            {
                if (_SetPRIADJ == value)
                {
                    return;
                }
                _SetPRIADJ = value;
                Notify("SetPRIADJ");
            }
        }

        int _Lock_ExecFrozen;
        public int Lock_ExecFrozen
        {
            get
            {
                return _Lock_ExecFrozen;
            }
            set
            {
                if (_Lock_ExecFrozen == value)
                {
                    return;
                }
                _Lock_ExecFrozen = value;
                Notify("Lock_ExecFrozen");
            }
        }

        /// <summary>
        /// The long and short available sizes decide BtnEnable, so their setters rerun
        /// SetBtnEnable.
        /// </summary>
        int _LongAvailable;
        public int LongAvailable
        {
            get
            {
                return _LongAvailable;
            }
            set
            {
                if (_LongAvailable == value)
                {
                    return;
                }
                _LongAvailable = value;
                Notify("LongAvailable");
                SetBtnEnable();
            }
        }

        int _ShortAvailable;
        public int ShortAvailable
        {
            get
            {
                return _ShortAvailable;
            }
            set
            {
                if (_ShortAvailable == value)
                {
                    return;
                }
                _ShortAvailable = value;
                Notify("ShortAvailable");
                SetBtnEnable();
            }
        }

        int _TodayBuyQty;
        public int TodayBuyQty
        {
            get
            {
                return _TodayBuyQty;
            }
            set
            {
                if (_TodayBuyQty == value)
                {
                    return;
                }
                _TodayBuyQty = value;
                Notify("TodayBuyQty");
            }
        }

        int _TodaySellQty;
        public int TodaySellQty
        {
            get
            {
                return _TodaySellQty;
            }
            set
            {
                if (_TodaySellQty == value)
                {
                    return;
                }
                _TodaySellQty = value;
                Notify("TodaySellQty");
            }
        }

        int _TodayTotalQty;
        public int TodayTotalQty
        {
            get
            {
                return _TodayTotalQty;
            }
            set
            {
                if (_TodayTotalQty == value)
                {
                    return;
                }
                _TodayTotalQty = value;
                Notify("TodayTotalQty");
            }
        }

        /// <summary>
        /// The color follows the sign: 1 for positive, 2 for negative, 0 for zero or the sentinel.
        /// Only TodayProfitString is notified, not TodayProfit.
        /// </summary>
        public decimal TodayProfit
        {
            get
            {
                return _TodayProfit;
            }
            set
            {
                if (_TodayProfit == value)
                {
                    return;
                }
                _TodayProfit = value;

                if (_TodayProfit == long.MinValue)
                {
                    ColorTodayProfit = 0;
                }
                else
                {
                    if (_TodayProfit > decimal.Zero)
                    {
                        this.ColorTodayProfit = 1;
                    }
                    else if (_TodayProfit < decimal.Zero)
                    {
                        this.ColorTodayProfit = 2;
                    }
                    else
                    {
                        this.ColorTodayProfit = 0;
                    }

                }

                Notify("TodayProfitString");
            }
        }

        public string TodayProfitString
        {
            get
            {
                return DecimalConverttoString(_TodayProfit);
            }
        }

        public string OptCombID
        {
            get
            {
                return _OptCombID;
            }
            set
            {
                if (_OptCombID == value)
                {
                    return;
                }

                _OptCombID = value;
                Notify("OptCombID");
            }
        }

        public string OptCombCode
        {
            get
            {
                return _OptCombCode;
            }
            set
            {
                if (_OptCombCode == value)
                {
                    return;
                }

                _OptCombCode = value;
                Notify("OptCombCode");
                Notify("OptCombCodeString");
            }
        }

        /// <summary>
        /// Looks up localized text under a key built from the combination code, falling back to the
        /// code itself when no entry exists.
        /// </summary>
        public string OptCombCodeString
        {
            get
            {
                return Func.GetResource("PositionAssembleSettingWindow.k01." + OptCombCode, OptCombCode).ToString();
            }
            set
            {

            }
        }

        int _OptCombEnableAmount;
        public int OptCombEnableAmount
        {
            get
            {
                return _OptCombEnableAmount;
            }
            set
            {
                if (_OptCombEnableAmount == value)
                {
                    return;
                }
                _OptCombEnableAmount = value;
                Notify("OptCombEnableAmount");
            }
        }

        public string HedgeFlag
        {
            get
            {
                return _HedgeFlag;
            }
            set
            {
                if (_HedgeFlag == value)
                {
                    return;
                }

                _HedgeFlag = value;
                Notify("HedgeFlag");
                Notify("HedgeFlagString");
            }
        }

        /// <summary>
        /// Localized hedge flag text keyed by the flag code; a missing entry yields empty text.
        /// </summary>
        public string HedgeFlagString
        {
            get
            {
                return Func.GetResource("HedgeFlag.k" + HedgeFlag, "").ToString();
            }
            set
            {
            }
        }

        public string HedgeFlag2
        {
            get
            {
                return _HedgeFlag2;
            }
            set
            {
                if (_HedgeFlag2 == value)
                {
                    return;
                }

                _HedgeFlag2 = value;
                Notify("HedgeFlag2");
                Notify("HedgeFlag2String");
            }
        }

        public string HedgeFlag2String
        {
            get
            {
                return Func.GetResource("HedgeFlag.k" + HedgeFlag2, "").ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// Set to '0' by the full constructor.
        /// </summary>
        string _OptionStyle;
        public string OptionStyle
        {
            get
            {
                return _OptionStyle;
            }
            set
            {
                if (_OptionStyle == value)
                {
                    return;
                }

                _OptionStyle = value;
                Notify("OptionStyle");
            }
        }

        /// <summary>
        /// Summarizes the exercise markers: 1 when marker 1 or 2 is visible, -1 when marker 3 or 4
        /// is, and 0 when none are, as on rows that are not option symbols. It is notified at the
        /// end of UpdateExerciseVisibility.
        /// </summary>
        public int ExerciseStatus
        {
            get
            {
                if (this.ExerciseVisibility1 == Visibility.Visible || this.ExerciseVisibility2 == Visibility.Visible)
                {
                    return 1;
                }
                else if (this.ExerciseVisibility3 == Visibility.Visible || this.ExerciseVisibility4 == Visibility.Visible)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            set
            {

            }
        }



        /// <summary>
        /// Computes InOutValue for calls and puts; CallPut must be exactly 'C' or 'P', and other
        /// values leave it unchanged. The future price is the first positive value among
        /// FutureSettlementPrice, FutureTradingPrice and FuturePrevSettlementPrice. Example: strike
        /// 100, no settlement price and a trade price of 103 give 3 for a call and -3 for a put.
        /// </summary>
        private void UpdateInOutValue()
        {
            if (CallPut == "C" || CallPut == "P")
            {
                decimal strikePrice = 0;
                decimal.TryParse(this.StrikePrice, out strikePrice);

                decimal futureTradingPrice = 0;
                // A value that fails to parse leaves 0, which also moves the chain on to the next
                // source.
                decimal.TryParse(this.FutureSettlementPrice, out futureTradingPrice);

                if (futureTradingPrice <= decimal.Zero)
                {
                    decimal.TryParse(this.FutureTradingPrice, out futureTradingPrice);
                }
                if (futureTradingPrice <= decimal.Zero)
                {
                    decimal.TryParse(this.FuturePrevSettlementPrice, out futureTradingPrice);
                }


                if (CallPut == "C")
                {
                    this.InOutValue = futureTradingPrice - strikePrice;
                }
                else if (CallPut == "P")
                {
                    this.InOutValue = strikePrice - futureTradingPrice;
                }
            }
        }

        /// <summary>
        /// For option symbols (prefix 'TC.O.'), recomputes LeftDay, the near-expiry marker, the
        /// four exercise markers and ValueType. Each marker is set through its property, so only
        /// real changes raise notifications.
        /// </summary>
        private void UpdateExerciseVisibility()
        {
            if (!this.Symbol.StartsWith("TC.O."))
            {
                return;
            }

            // Stays -1 when EndDate is empty or cannot be read, which keeps the near-expiry marker
            // collapsed.
            int InclusiveDays2 = -1;
            try
            {
                DateTime datBegin2 = System.DateTime.Now;
                DateTime _Start = System.Convert.ToDateTime(datBegin2.ToString("yyyy/MM/dd"));

                string endDate = this.EndDate;
                // A null EndDate throws on Length and is caught, the same as an unreadable one.
                if (endDate.Length == 8)
                {
                    endDate = endDate.Substring(0, 4) + "/" + endDate.Substring(4, 2) + "/" + endDate.Substring(6, 2);
                }
                if (endDate != "")
                {
                    DateTime _End = System.Convert.ToDateTime(endDate);

                    TimeSpan DiffResult = _End.Subtract(_Start);

                    InclusiveDays2 = DiffResult.Days;
                    this.LeftDay = InclusiveDays2;
                }
            }
            catch (Exception)
            {
            }
            // 0 to 6 days inclusive shows the marker: 3 days left shows it, while 7 days or an
            // expired date (a negative count) hides it.
            if (InclusiveDays2 >= 0 && InclusiveDays2 <= 6)
            {
                this.TimeCloseVisibility = Visibility.Visible;
            }
            else
            {
                this.TimeCloseVisibility = Visibility.Collapsed;

            }


            // The future price is chosen with the same fallback chain as UpdateInOutValue; text
            // that does not parse counts as 0.
            decimal strikePrice = 0;
            decimal.TryParse(this.StrikePrice, out strikePrice);

            decimal futureTradingPrice = 0;
            decimal.TryParse(this.FutureSettlementPrice, out futureTradingPrice);

            if (futureTradingPrice <= decimal.Zero)
            {
                decimal.TryParse(this.FutureTradingPrice, out futureTradingPrice);
            }
            if (futureTradingPrice <= decimal.Zero)
            {
                decimal.TryParse(this.FuturePrevSettlementPrice, out futureTradingPrice);
            }



            // A missing price or strike is treated like the out-of-value case: ValueType 2,
            // markers 1 and 2 hidden, marker 3 shown for a row with long size and marker 4
            // otherwise. This path returns before the ExerciseStatus notification.
            if (futureTradingPrice == decimal.Zero || strikePrice == decimal.Zero)
            {
                this.ValueType = 2;
                ExerciseVisibility1 = Visibility.Collapsed;
                ExerciseVisibility2 = Visibility.Collapsed;
                if (this.SumLongQty > 0)
                {
                    ExerciseVisibility3 = Visibility.Visible;
                    ExerciseVisibility4 = Visibility.Collapsed;
                }
                else
                {
                    ExerciseVisibility3 = Visibility.Collapsed;
                    ExerciseVisibility4 = Visibility.Visible;
                }
                return;
            }


            // A call is in value only when the future price is strictly above the strike; an equal
            // price falls to the other branch. Example: strike 100, future 105 and SumLongQty 2
            // show marker 1, so ExerciseStatus is 1.
            if (CallPut == "C")
            {
                if (futureTradingPrice > strikePrice)
                {
                    this.ValueType = 1;
                    ExerciseVisibility3 = Visibility.Collapsed;
                    ExerciseVisibility4 = Visibility.Collapsed;
                    if (this.SumLongQty > 0)
                    {
                        ExerciseVisibility1 = Visibility.Visible;
                        ExerciseVisibility2 = Visibility.Collapsed;
                    }
                    else
                    {
                        ExerciseVisibility1 = Visibility.Collapsed;
                        ExerciseVisibility2 = Visibility.Visible;
                    }
                }
                else
                {
                    this.ValueType = 2;
                    ExerciseVisibility1 = Visibility.Collapsed;
                    ExerciseVisibility2 = Visibility.Collapsed;
                    if (this.SumLongQty > 0)
                    {
                        ExerciseVisibility3 = Visibility.Visible;
                        ExerciseVisibility4 = Visibility.Collapsed;
                    }
                    else
                    {
                        ExerciseVisibility3 = Visibility.Collapsed;
                        ExerciseVisibility4 = Visibility.Visible;
                    }
                }
            }
            else if (CallPut == "P")
            {
                // A put is in value when the future price is strictly below the strike: strike
                // 100, future 96 and no long size show marker 2.
                if (futureTradingPrice < strikePrice)
                {
                    this.ValueType = 1;
                    ExerciseVisibility3 = Visibility.Collapsed;
                    ExerciseVisibility4 = Visibility.Collapsed;
                    if (this.SumLongQty > 0)
                    {
                        ExerciseVisibility1 = Visibility.Visible;
                        ExerciseVisibility2 = Visibility.Collapsed;
                    }
                    else
                    {
                        ExerciseVisibility1 = Visibility.Collapsed;
                        ExerciseVisibility2 = Visibility.Visible;
                    }
                }
                else
                {
                    this.ValueType = 2;
                    ExerciseVisibility1 = Visibility.Collapsed;
                    ExerciseVisibility2 = Visibility.Collapsed;
                    if (this.SumLongQty > 0)
                    {
                        ExerciseVisibility3 = Visibility.Visible;
                        ExerciseVisibility4 = Visibility.Collapsed;
                    }
                    else
                    {
                        ExerciseVisibility3 = Visibility.Collapsed;
                        ExerciseVisibility4 = Visibility.Visible;
                    }
                }
            }

            Notify("ExerciseStatus");
        }




        /// <summary>
        /// Enables the action button when either side has a positive available size that does not
        /// exceed its held size. Example: SumLongQty 5 with LongAvailable 3 enables it, while
        /// LongAvailable and ShortAvailable both at 0 disable it. The flag is written through
        /// BtnEnable, so the UI hears only changes.
        /// </summary>
        private void SetBtnEnable()
        {
            bool isEnable = false;
            try
            {
                if (this.SumLongQty >= this.LongAvailable && this.LongAvailable > 0)
                {
                    isEnable = true;
                }
                else if (this.SumShortQty >= this.ShortAvailable && this.ShortAvailable > 0)
                {
                    isEnable = true;
                }
                else
                {
                    isEnable = false;
                }
            }
            catch (Exception ex2)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex2.StackTrace });
            }
            this.BtnEnable = isEnable;
        }

        private void CalcMVO(string broker_acc)
        {
        }

        public void CalcMarketValue()
        {
        }

        public void CalcShortLongMarketValue()
        {
        }


        /// <summary>
        /// The leverage ratio is AbsMarketValue times an exchange rate, divided by Dynamic_Query of
        /// the first margin record in Common.BaseCurrencyString for the same broker and account.
        /// Example: 50000 at rate 1 over 25000 gives 2, shown as '2.00'. With no matching record,
        /// the ratio keeps its previous value. Errors are logged, not thrown.
        /// </summary>
        public void CalcPositionLeverageRatio()
        {
            try
            {
                if (this.AbsMarketValue == long.MinValue)
                {
                    this.PositionLeverageRatio = long.MinValue;
                    return;
                }

                // Iterates a ToList copy of the shared list, so the loop does not enumerate the
                // live list.
                foreach (var margindata in Common.list_all_margin.ToList())
                {
                    if (margindata.CurrencyToClient == Common.BaseCurrencyString && margindata.BrokerID + "-" + margindata.Account == this.BrokerID + "-" + this.Account)
                    {
                        string currencyToSystem = margindata.CurrencyToSystem;
                        decimal exRate = decimal.One;

                        // The row's own ExchangeRate wins when it is neither the sentinel nor
                        // zero; otherwise a rate is looked up by a 'system/client' currency pair
                        // string.
                        if (this.ExchangeRate != long.MinValue && this.ExchangeRate != decimal.Zero)
                        {
                            exRate = this.ExchangeRate;
                        }
                        else
                        {
                            string s3x = Util.GetCurrencyExchangeRate(currencyToSystem + "/" + this.CurrencyToClient);
                            // If the looked-up text does not parse, TryParse leaves exRate at 0
                            // and the ratio comes out as 0.
                            decimal.TryParse(s3x, out exRate);
                        }

                        // A sentinel or zero margin would divide by zero, so the ratio is set to
                        // the sentinel and shows '-'.
                        if (margindata.Dynamic_Query == long.MinValue || margindata.Dynamic_Query == decimal.Zero)
                        {
                            this.PositionLeverageRatio = long.MinValue;
                            break;
                        }

                        this.PositionLeverageRatio = this.AbsMarketValue * exRate / margindata.Dynamic_Query;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// Position cost is AvgPrice scaled down by 10000000000, times the instrument's point value
        /// and the signed size. Example: AvgPrice 25000000000 scales to 2.5; with point value 10
        /// and a net long Qty of 4 the cost is 100, and a net short row gives -100. Each assignment
        /// goes through PositionCost, whose setter also rebuilds DayPLPercent and NetPLPercent.
        /// </summary>
        public void CalcPositionCost()
        {
            try
            {
                // The cast to decimal comes before the division so the fractional part is kept.
                decimal iAvgPrice = (decimal)this.AvgPrice / 10000000000;

                // A sentinel AvgPrice stays negative after scaling, so it lands in the else branch
                // and the cost becomes the sentinel.
                if (iAvgPrice >= 0)
                {
                    decimal pointValue = 0;
                    // The point value arrives as text from the instrument info; if it does not
                    // parse, the cost becomes the sentinel.
                    string value4 = Util.GetInstrumentInfo(this.Symbol).PointValue;
                    if (decimal.TryParse(value4, out pointValue))
                    {
                        // With Qty 0, the long sum is used instead, so a row with SumLongQty 0
                        // costs 0.
                        if (this.Qty == 0)
                        {
                            this.PositionCost = iAvgPrice * pointValue * this.SumLongQty;
                        }
                        else
                        {
                            if (this.SumLongQty > this.SumShortQty)
                            {
                                this.PositionCost = iAvgPrice * this.Qty * pointValue;
                            }
                            else
                            {
                                this.PositionCost = iAvgPrice * -this.Qty * pointValue;
                            }
                        }

                        // Cost color is 1 for positive and 2 for negative; a zero cost keeps the
                        // previous color.
                        if (this.PositionCost > decimal.Zero)
                        {
                            this.ColorPositionCost = 1;
                        }
                        else if (this.PositionCost < decimal.Zero)
                        {
                            this.ColorPositionCost = 2;
                        }
                    }
                    else
                    {
                        this.PositionCost = long.MinValue;
                    }
                }
                else
                {
                    this.PositionCost = long.MinValue;
                }
                // Side and quantity colors are recomputed here too, so they refresh even when the
                // cost did not change and the setter returned early.
                if (this.SumLongQty > this.SumShortQty)
                {
                    ColorSide = 3;
                }
                else
                {
                    ColorSide = 4;
                }

                if (this.SumLongQty > this.SumShortQty)
                {
                    ColorQty = 1;
                }
                else if (this.SumLongQty < this.SumShortQty)
                {
                    ColorQty = 2;
                }
                else
                {
                    ColorQty = 0;
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// Open cost uses the CalcPositionCost formula with OpenPrice in place of AvgPrice, and the
        /// OpenCost setter rebuilds OpenPLPercent. A sentinel price or a point value that does not
        /// parse stores the sentinel.
        /// </summary>
        public void CalcOpenCost()
        {
            try
            {
                decimal iOpenPrice = (decimal)this.OpenPrice / 10000000000;
                if (iOpenPrice >= 0)
                {
                    decimal pointValue = 0;
                    string iPointValue = Util.GetInstrumentInfo(this.Symbol).PointValue;
                    if (decimal.TryParse(iPointValue, out pointValue))
                    {
                        if (this.Qty == 0)
                        {
                            this.OpenCost = iOpenPrice * pointValue * this.SumLongQty;
                        }
                        else
                        {
                            if (this.SumLongQty > this.SumShortQty)
                            {
                                this.OpenCost = iOpenPrice * this.Qty * pointValue;
                            }
                            else
                            {
                                this.OpenCost = iOpenPrice * -this.Qty * pointValue;
                            }
                        }

                        // ColorOpenCost takes its sign from PositionCost, so calling
                        // CalcPositionCost first keeps this color current.
                        decimal tmpPC = this.PositionCost == long.MinValue ? 0 : this.PositionCost;
                        if (tmpPC > decimal.Zero)
                        {
                            this.ColorOpenCost = 1;
                        }
                        else if (tmpPC < decimal.Zero)
                        {
                            this.ColorOpenCost = 2;
                        }
                    }
                    else
                    {
                        this.OpenCost = long.MinValue;
                    }
                }
                else
                {
                    this.OpenCost = long.MinValue;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.StackTrace });
            }
        }


        /// <summary>
        /// Exercise value is the price difference times the point value times SumLongQty, using
        /// FutureTradingPrice only. Example: a call with strike 100, future 103, point value 10 and
        /// long size 2 gives 60. The result is not floored at zero, so an out-of-value call gives a
        /// negative figure.
        /// </summary>
        private void CalcExerciseValue()
        {
            if (string.IsNullOrEmpty(this.CallPut))
            {
                return;
            }

            decimal strikePrice = 0;
            // Empty CallPut returns above; a value other than 'C' or 'P' falls through both
            // branches and leaves ExerciseValue unchanged.
            decimal.TryParse(this.StrikePrice, out strikePrice);

            decimal futureTradingPrice = 0;
            decimal.TryParse(this.FutureTradingPrice, out futureTradingPrice);

            decimal pointValue = 0;
            string iPointValue = Util.GetInstrumentInfo(this.Symbol).PointValue;
            decimal.TryParse(iPointValue, out pointValue);


            if (this.CallPut == "C")
            {
                // For a flat or short-only row, SumLongQty is 0 and the value is 0.
                this.ExerciseValue = (futureTradingPrice - strikePrice) * pointValue * this.SumLongQty;
            }
            else if (this.CallPut == "P")
            {
                this.ExerciseValue = (strikePrice - futureTradingPrice) * pointValue * this.SumLongQty;
            }
        }


        /// <summary>
        /// Object handed to whoever reads the row; it starts as the row itself, and setting it
        /// raises no notification.
        /// </summary>
        public object dataobj
        {
            get
            {
                return _dataobj;
            }
            set
            {
                _dataobj = value;
            }
        }
        /// <summary>
        /// Stored quote object; setting it raises no notification.
        /// </summary>
        public object QuoteData
        {
            get
            {
                return _QuoteData;

            }
            set
            {

                _QuoteData = value;


            }
        }
        public object QuoteDataGreeks
        {
            get
            {
                return _QuoteDataGreeks;

            }
            set
            {

                _QuoteDataGreeks = value;


            }
        }

        /// <summary>
        /// Both long.MinValue and int.MinValue are treated as "no value" and render '-'. Otherwise
        /// Common.isDecimal '1' selects N0 (no decimals) and anything else selects N (two
        /// decimals), both culture-formatted: 1234.567 gives '1,235' or '1,234.57' under en-US.
        /// </summary>
        public string DecimalConverttoString(decimal deci)
        {
            if (deci == long.MinValue || deci == int.MinValue)
            {
                return "-";
            }
            else
            {
                if (Common.isDecimal == "1")
                {
                    return deci.ToString("N0");
                }
                else
                {
                    return deci.ToString("N");
                }
            }
        }




        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when anyone is subscribed; handlers run on
        /// the caller's thread.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Re-raises every price string. These read instrument info and Common.ShowDigitLength at
        /// read time, and those can change without any setter here running.
        /// </summary>
        public void NotifyAvgPrice()
        {
            this.Notify("ShortAvgPriceString");
            this.Notify("LongAvgPriceString");
            this.Notify("AvgPriceString");
            this.Notify("OpenPriceString");
            this.Notify("ShortOpenPriceString");
            this.Notify("LongOpenPriceString");
            this.Notify("TdSellAvgPriceString");
            this.Notify("TdBuyAvgPriceString");
        }

        /// <summary>
        /// Re-raises the decimal display strings. They read Common.isDecimal on each call, so a
        /// change there shows only after a call like this one.
        /// </summary>
        public void NotifyAll()
        {
            this.Notify("OpenPLString");
            this.Notify("DayPLString");
            this.Notify("NetPLString");
            this.Notify("PositionCostString");
            this.Notify("MarketValueString");
            this.Notify("RealValueString");
            this.Notify("UsedMarginString");
            this.Notify("FrozenMarginString");
            this.Notify("CommissionString");

            this.Notify("OpenPriceString");

            this.Notify("LongFrozenAmountString");
            this.Notify("ShortFrozenAmountString");

            this.Notify("OpenAmountString");
            this.Notify("CloseAmountString");
            this.Notify("OpenCostString");
            this.Notify("CloseProfitByDateString");
            this.Notify("CloseProfitByTradeString");
            this.Notify("PreMarginString");
            this.Notify("FrozenCashString");
            this.Notify("CashInString");
            this.Notify("StrikeFrozenAmountString");

            this.Notify("InOutValueString");
            this.Notify("TodayProfitString");
        }
    }

}
