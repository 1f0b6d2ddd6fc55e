/*
 * Holds one account's margin and funds figures for data-bound display, and raises PropertyChanged
 * so views refresh. Each figure has a decimal backing field and a property whose setter skips
 * unchanged values. The setter raises change events for the figure's display name and, for some
 * figures, recomputes dependents such as Equity, SumEquity and the Risk percentage. A paired
 * String property formats the value through DecimalConverttoString and shows "-" for
 * Define.INT_UNDEFINED. Market-value totals come from scanning the shared Common.list_all_position
 * for positions of the same broker and account, converted by exchange rate, and these totals feed
 * two ratio calculations. Values the constructor writes straight into fields raise nothing, so
 * NotifyAll refreshes the bound String properties in bulk, while FloatProfitForOptionTrader pushes
 * a message instead of raising an event.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Collections.ObjectModel;
using TCoreAPI;

namespace Order
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bindings can observe each figure; an instance can also
    /// carry child MarginData rows in DetailData, giving a two-level view built from the same type.
    /// </summary>
    public class MarginData : INotifyPropertyChanged
    {
        /// <summary>
        /// Identity strings. BrokerID and Account are joined as "BrokerID-Account" to form the key
        /// used for the display-name lookup in ShowAccount, for matching positions in the
        /// market-value sums, and inside the pushed profit message.
        /// </summary>
        private string _AccountName;
        private string _LoginID;
        private string _BrokerID;
        private string _Account;
        private string _UserName;

        /// <summary>
        /// Decimal figures that the constructor takes default to Define.INT_UNDEFINED. The rest,
        /// for example _Dynamic, _UsedMargin and _Equity, start at the decimal default of zero, so
        /// their texts format a number rather than "-" until a value is assigned.
        /// </summary>
        private decimal _BeginningBalance;
        private decimal _PreCredit;
        private decimal _PreMortgage;
        private decimal _Mortgage;
        private decimal _Deposit;
        private decimal _Withdraw;
        private decimal _EndingBalance;
        private decimal _GrossPL;
        private decimal _GrossOptionPL;
        private decimal _OpenTradeEquity;
        private decimal _OpenTradeEquityFuture;
        private decimal _Commission;
        private decimal _CurrMargin;
        private decimal _UsedMargin;
        private decimal _FrozenMargin;
        private decimal _FrozenCommission;
        private decimal _OptionPremium;
        private decimal _FrozenCash;
        private decimal _Credit;
        private decimal _ExcessEquity;
        private decimal _ExcessEquity_Query;
        private decimal _ReserveBalance;
        private decimal _WithdrawQuota;
        private decimal _PreMargin;
        private decimal _Dynamic;
        private decimal _Dynamic_Query;
        /// <summary>
        /// _Risk is stored as finished percentage text written by UpdateRisk, whereas _RefRisk
        /// stays a decimal and is formatted only when RefRiskString is read.
        /// </summary>
        private string _Risk;
        private decimal _RefRisk;
        private string _CurrencyToClient;
        /// <summary>
        /// _CurrencyToSystem is not set by the constructor and stays null until assigned. The
        /// market-value sums and the FloatProfitForOptionTrader push key both read it, and a null
        /// value concatenates as an empty piece of text.
        /// </summary>
        private string _CurrencyToSystem;
        private string _AccountType;
        private decimal _CashIn;
        private decimal _OTEnPL;
        private decimal _NetLiquidityValue;
        private decimal _MVO = 0;
        private decimal _MVS;
        private decimal _DeliveryMargin;
        private decimal _PreFundMortgageIn;
        private decimal _PreFundMortgageOut;
        private decimal _FundMortgageIn;
        private decimal _FundMortgageOut;
        private decimal _FundMortgageAvailable;
        private decimal _MortgageableFund;
        private decimal _SpecProductMargin;
        private decimal _SpecProductFrozenMargin;
        private decimal _SpecProductCommission;
        private decimal _SpecProductFrozenCommission;
        private decimal _SpecProductPositionProfit;
        private decimal _SpecProductCloseProfit;
        private decimal _SpecProductPositionProfitByAlg;
        private decimal _SpecProductExchangeMargin;
        /// <summary>
        /// Starts as Collapsed, so anything bound to MultipleCurrencyVisibility stays hidden until
        /// a caller sets another value.
        /// </summary>
        private Visibility _MultipleCurrencyVisibility = Visibility.Collapsed;
        /// <summary>
        /// Assigned in the constructor from the application's image folder and exposed through
        /// ExpandImage.
        /// </summary>
        private BitmapImage _ExpandImage;
        private decimal _ShortLongRatio;
        private decimal _MarginLeverageRatio;
        private decimal _SumMarketValue;
        private decimal _SumNetMarketValue;
        private string _CurrencyConversionRate;
        private string _ExchangeRate;
        private string _TransactDate;
        private string _TransactTime;
        private decimal _GrossAssetValue;
        private decimal _BondNetMarketValue;
        private decimal _NetPL;
        private decimal _ExchangeClearinigFee;
        private decimal _UPLForOptions;
        private decimal _ExerciseIncome;
        private decimal _Equity;
        private decimal _LongOptionNetMarketValue;
        private decimal _ShortOptionNetMarketValue;
        private decimal _SumEquity;
        private decimal _MarginExcess;
        private decimal _AdjustedEquity;
        private decimal _MarginDeficit;
        private decimal _BrokerageFee;
        private decimal _CashActivity;
        private decimal _OptionNetMarketValue;
        private decimal _AccountValueAtMarket;
        private decimal _InitialMarginRequirement;
        private decimal _PreDeposit;
        private decimal _ExchangeMargin;
        private decimal _ExchangeDeliveryMargin;
        private decimal _ConvertedAccountValueAtMkt;
        private decimal _IncomeBalance;
        private decimal _InterestBase;
        private decimal _Interest;
        private decimal _DayTradeMargin;
        private decimal _EFTXMargin;
        private decimal _WithholdPremiun;
        private decimal _PreTotalEquity;
        private decimal _ToatlRiskInterests_Night;
        private decimal _OpenFutureEquity_Night;
        private decimal _RiskInterests_Night;
        private decimal _AvailableAmount;
        private decimal _RiskRate;
        private decimal _MsgEquity;
        private decimal _MsgExcessEquity;
        private decimal _MaintenanceMarginRequirement;
        private decimal _MsgTotalEquity;
        private decimal _MarginLevel;
        private bool _ChkStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached.
        /// The names are plain strings, so renaming a property means changing every Notify call and
        /// the NotifyAll list, or bound views stop refreshing for it.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// _OB starts empty, so OBString asks for the resource key "MarginTC.k86." with nothing
        /// appended until OB is set.
        /// </summary>
        private string _OB = "";
        //尚未交收买入总额。
        private decimal _SHPurchaseLimitAmt = Define.INT_UNDEFINED;
        //尚未交收买入总额剩余额度。
        private decimal _SHPurchaseLimitAmtRest = Define.INT_UNDEFINED;
        //深圳买入总额显示。
        private decimal _SZPurchaseLimitAmt = Define.INT_UNDEFINED;
        //深圳买入总额剩余额度。
        private decimal _SZPurchaseLimitAmtRest = Define.INT_UNDEFINED;
        //股票市值。
        private decimal _StockMarketValue = Define.INT_UNDEFINED;
        //成交浮动盈亏
        private decimal _FloatProfitByTrade = Define.INT_UNDEFINED;
        //持仓浮动盈亏
        private decimal _FloatProfitByDate = Define.INT_UNDEFINED;

        /// <summary>
        /// 期权版-账户浮动盈亏
        /// </summary>
        private decimal _FloatProfitForOptionTrader = Define.INT_UNDEFINED;

        /// <summary>
        /// Each instance creates its own child collection here, so DetailData is not null unless a
        /// caller assigns null through the setter.
        /// </summary>
        private ObservableCollection<MarginData> _DetailData = new ObservableCollection<MarginData>();

        /// <summary>
        /// Every optional figure defaults to Define.INT_UNDEFINED, which the String properties show
        /// as "-", and CurrencyToClient defaults to "-". Arguments go straight into the backing
        /// fields, so no PropertyChanged fires and no derived figure such as Equity, SumEquity or
        /// Risk is computed. Set the properties afterwards, or call NotifyAll, when a bound view
        /// must pick up the values.
        /// </summary>
        public MarginData(string accountName = "", string loginID = "", string brokerID = "", string account = "",
            decimal beginningBalance = Define.INT_UNDEFINED, decimal preCredit = Define.INT_UNDEFINED, decimal preMortgage = Define.INT_UNDEFINED,
            decimal mortgage = Define.INT_UNDEFINED, decimal deposit = Define.INT_UNDEFINED, decimal withdraw = Define.INT_UNDEFINED,
            decimal endingBalance = Define.INT_UNDEFINED, decimal grossPL = Define.INT_UNDEFINED, decimal grossOptionPL = Define.INT_UNDEFINED, decimal openTradeEquity = Define.INT_UNDEFINED,
            decimal commission = Define.INT_UNDEFINED, decimal currMargin = Define.INT_UNDEFINED, decimal frozenMargin = Define.INT_UNDEFINED, decimal frozenCommission = Define.INT_UNDEFINED,
            decimal optionPremium = Define.INT_UNDEFINED, decimal frozenCash = Define.INT_UNDEFINED, decimal credit = Define.INT_UNDEFINED, decimal excessEquity = Define.INT_UNDEFINED,
            decimal reserveBalance = Define.INT_UNDEFINED, decimal withdrawQuota = Define.INT_UNDEFINED, decimal preMargin = Define.INT_UNDEFINED,
            string currencytoclient = "-", decimal cashIn = Define.INT_UNDEFINED, decimal otenpl = Define.INT_UNDEFINED)
        {
            _AccountName = accountName;
            _LoginID = loginID;
            _BrokerID = brokerID;
            _Account = account;

            _BeginningBalance = beginningBalance;
            _PreCredit = preCredit;
            _PreMortgage = preMortgage;
            _Mortgage = mortgage;
            _Deposit = deposit;
            _Withdraw = withdraw;
            _EndingBalance = endingBalance;
            _GrossPL = grossPL;
            _GrossOptionPL = grossOptionPL;
            _OpenTradeEquity = openTradeEquity;
            _Commission = commission;
            _CurrMargin = currMargin;
            _FrozenMargin = frozenMargin;
            _FrozenCommission = frozenCommission;
            _OptionPremium = optionPremium;
            _FrozenCash = frozenCash;
            _Credit = credit;
            _ExcessEquity = excessEquity;
            _ReserveBalance = reserveBalance;
            _WithdrawQuota = withdrawQuota;
            _PreMargin = preMargin;
            _CurrencyToClient = currencytoclient;
            _CashIn = cashIn;
            _OTEnPL = otenpl;
            // AccountType starts as an empty string rather than null.
            _AccountType = "";
            // Builds the path by appending "Images/expand.png" to
            // I4Framework.Prop.AppDictionariesAPath and loads it as a PNG through
            // I4Framework.Func.GetImageFromFile. The result backs ExpandImage and is set without a
            // change event, since no view is bound during construction.
            this._ExpandImage = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + @"Images/expand.png"
                , System.Drawing.Imaging.ImageFormat.Png, true);  
        }
        /// <summary>
        /// Raises PropertyChanged for a fixed list of display property names so a view re-reads
        /// them after fields changed without their setters, for example right after construction.
        /// It only raises events and recomputes nothing. Names not listed, such as Risk,
        /// RefRiskString, UsedMarginString, OBString, AvailableAmountString, RiskRateString, the
        /// ratio strings, the SH and SZ purchase-limit texts and StockMarketValueString, refresh
        /// only through their own setters.
        /// </summary>
        public void NotifyAll()
        {
            this.Notify("BeginningBalanceString");
            this.Notify("PreCreditString");
            this.Notify("PreMortgageString");
            this.Notify("MortgageString");
            this.Notify("DepositString");
            this.Notify("WithdrawString");
            this.Notify("EndingBalanceString");
            this.Notify("GrossPLString");
            this.Notify("GrossOptionPL");
            this.Notify("OpenTradeEquityString");
            this.Notify("OpenTradeEquityFutureString");
            this.Notify("CommissionString");
            this.Notify("CurrMarginString");
            this.Notify("FrozenMarginString");
            this.Notify("FrozenCommissionString");
            this.Notify("OptionPremiumString");
            this.Notify("FrozenCashString");
            this.Notify("CreditString");
            this.Notify("ExcessEquityString");
            this.Notify("ExcessEquity_QueryString");
            this.Notify("ReserveBalanceString");
            this.Notify("WithdrawQuotaString");
            this.Notify("PreMarginString");
            this.Notify("DynamicString");
            this.Notify("Dynamic_QueryString");
            this.Notify("CashInString");
            this.Notify("OTEnPLString");
            this.Notify("NetLiquidityValueString");
            this.Notify("MVOString");
            this.Notify("MVSString");
            this.Notify("DeliveryMarginString");
            this.Notify("PreFundMortgageInString");
            this.Notify("PreFundMortgageOutString");
            this.Notify("FundMortgageInString");
            this.Notify("FundMortgageOutString");
            this.Notify("FundMortgageAvailableString");
            this.Notify("MortgageableFundString");
            this.Notify("SpecProductMarginString");
            this.Notify("SpecProductFrozenMarginString");
            this.Notify("SpecProductCommissionString");
            this.Notify("SpecProductFrozenCommissionString");
            this.Notify("SpecProductPositionProfitString");
            this.Notify("SpecProductCloseProfitString");
            this.Notify("SpecProductPositionProfitByAlgString");
            this.Notify("SpecProductExchangeMarginString");
            this.Notify("ConvertedAccountValueAtMktString");
            this.Notify("NetPLString");
            this.Notify("ExchangeClearinigFeeString");
            this.Notify("UPLForOptionsString");
            this.Notify("ExerciseIncomeString");
            this.Notify("EquityString");
            this.Notify("LongOptionNetMarketValueString");
            this.Notify("ShortOptionNetMarketValueString");
            this.Notify("SumEquityString");
            this.Notify("MarginExcessString");
            this.Notify("AdjustedEquityString");
            this.Notify("MarginDeficitString");
            this.Notify("BrokerageFeeString");
            this.Notify("CashActivityString");
            this.Notify("OptionNetMarketValueString");
            this.Notify("AccountValueAtMarketString");
            this.Notify("InitialMarginRequirementString");

            // This second group covers the deposit, exchange margin, interest and night-session
            // figures, followed by the profit and market-value totals.
            this.Notify("PreDepositString");
            this.Notify("ExchangeMarginString");
            this.Notify("ExchangeDeliveryMarginString");
            this.Notify("IncomeBalanceString");
            this.Notify("InterestBaseString");
            this.Notify("InterestString");
            this.Notify("DayTradeMarginString");
            this.Notify("EFTXMarginString");
            this.Notify("WithholdPremiunString");
            this.Notify("PreTotalEquityString");
            this.Notify("ToatlRiskInterests_NightString");
            this.Notify("OpenFutureEquity_NightString");
            this.Notify("RiskInterests_NightString");
            this.Notify("FloatProfitByTradeString");
            this.Notify("FloatProfitByDateString");
            this.Notify("SumNetMarketValueString");
            this.Notify("SumMarketValueString");
            this.Notify("BondNetMarketValueString");
            this.Notify("GrossAssetValueString");
        }
        private void CalcExcessEquity()
        {
        }

        public void CalcDynamic()
        {
        }

        private void CalcOTEnPL()
        {
        }

        private void CalcNetLiquidityValue()
        {
        }


        private void CalcMVS()
        {
        }

        /// <summary>
        /// Rebuilds the Risk text from CurrMargin and Dynamic. Common.MarginLevelCal, read on every
        /// call, picks the direction: "1" gives CurrMargin divided by Dynamic, and any other value
        /// gives Dynamic divided by CurrMargin. The quotient is rounded to four places and then
        /// multiplied by 100, so the percentage carries at most two meaningful decimals. The
        /// CurrMargin and Dynamic setters call this method.
        /// </summary>
        private void UpdateRisk()
        {
            try
            {
                // An input equal to Define.INT_UNDEFINED counts as zero. An unset margin or equity
                // therefore reaches the zero-divisor guard below instead of dividing by the
                // sentinel.
                decimal currMargin = this._CurrMargin == Define.INT_UNDEFINED ? 0 : this._CurrMargin;
                decimal dynamic = this._Dynamic == Define.INT_UNDEFINED ? 0 : this._Dynamic;
                // risk stays 0 when the divisor is zero, so the text becomes "0.00%" and decimal
                // division never throws DivideByZeroException here.
                decimal risk=0;

                if (Common.MarginLevelCal == "1")
                {
                    if (dynamic != 0)
                    {
                        // Example with CurrMargin 2500 and Dynamic 10000 in mode "1": 2500/10000 =
                        // 0.25, rounded to 0.2500, times 100 = 25.00, shown as "25.00%".
                        risk = Math.Round(currMargin / dynamic, 4) * 100;
                    }
                }
                else
                {
                    //Margin Level=Dynamic/Current maintenance margin
                    if (currMargin != 0)
                    {
                        // Same inputs in the other mode: 10000/2500 = 4, times 100 = 400, shown as
                        // "400.00%". With 1000 over 3000 the quotient 0.3333… rounds to 0.3333 and
                        // shows as "33.33%".
                        risk = Math.Round(dynamic / currMargin, 4) * 100;
                    }
                }

                // Goes through the Risk setter, so PropertyChanged("Risk") fires only when the
                // text differs from the previous one. "F2" uses the current culture's decimal
                // separator.
                this.Risk = risk.ToString("F2") + "%";
                
            }
            catch (Exception ex)
            {
                // Any exception, for instance an overflow from a huge quotient, is logged through
                // Func.SystemLogger with message and stack trace and then swallowed, which leaves
                // Risk at its previous text.
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private void UpdateRefRisk()
        {
        }

        /// <summary>
        /// 帐户共计市值大/动用资金=帐户共计市值(sumMarketValue)/静态权益(sumDynamic)
        /// </summary>
        public void CalcMarginLeverageRatio()
        {
            // Divides SumMarketValue by Dynamic_Query. If either value is Define.INT_UNDEFINED, or
            // Dynamic_Query is zero, the ratio becomes the sentinel, which
            // MarginLeverageRatioString shows as "-". Example: 500000 over 200000 gives 2.5. The
            // SumMarketValue setter runs this method, but a change to Dynamic_Query alone does
            // not.
            try
            {
                if (this.Dynamic_Query != Define.INT_UNDEFINED && this.SumMarketValue != Define.INT_UNDEFINED && this.Dynamic_Query != 0)
                {
                    // No rounding is done here; the value is rounded only when
                    // MarginLeverageRatioString formats it with "N".
                    this.MarginLeverageRatio = this.SumMarketValue / this.Dynamic_Query;
                }
                else
                {
                    this.MarginLeverageRatio = Define.INT_UNDEFINED;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Totals the absolute market value, converted into the system currency, of each position
        /// in Common.list_all_position whose "BrokerID-Account" key equals this row's. The total
        /// goes into SumMarketValue, whose setter then recomputes MarginLeverageRatio. With no
        /// matching positions the total is 0, not the sentinel.
        /// </summary>
        public void CalcSumMarketValue()
        {
            try
            {
                decimal SumSumMarketValue = 0;
               
                // ToList iterates over a copy of the shared list, so the loop does not enumerate
                // the shared collection itself while it runs.
                foreach (PositionData post in Common.list_all_position.ToList())
                {
                    // Both sides build the text "BrokerID-Account" and compare it, so broker and
                    // account must match exactly, letter case included.
                    if (this.BrokerID + "-" + this.Account == post.BrokerID + "-" + post.Account)
                    {
                        // Starts at 1, but either branch below overwrites it.
                        decimal ExchangeRate = 1;
                        // The position's own ExchangeRate is preferred when it is defined.
                        // Otherwise the rate is looked up by the pair text "position client
                        // currency/this system currency", for example "USD/HKD". A null
                        // CurrencyToSystem turns that text into "USD/".
                        if (post.ExchangeRate != Define.INT_UNDEFINED)
                        {
                            ExchangeRate = post.ExchangeRate;
                        }
                        else
                        {
                            string exchangeRate = Util.GetCurrencyExchangeRate(post.CurrencyToClient + "/" + this.CurrencyToSystem);
                            // decimal.TryParse sets the out value to 0 when parsing fails, so a
                            // rate text that does not parse makes this position add nothing to the
                            // total.
                            decimal.TryParse(exchangeRate, out ExchangeRate);
                        }

                        // Positions whose AbsMarketValue is undefined are skipped. Example: 100000
                        // at rate 1 plus 20000 at rate 7.8 gives 100000 + 156000 = 256000.
                        if (post.AbsMarketValue != Define.INT_UNDEFINED)
                        {
                            SumSumMarketValue += post.AbsMarketValue * ExchangeRate;
                        }
                    }
                }

                // The property is assigned once after the loop, so the dependent ratio is
                // recomputed a single time. An exception partway through the loop leaves the old
                // total in place.
                this.SumMarketValue = SumSumMarketValue;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// 空頭市值比率%==空售部位淨市值/帳戶動態權益
        /// </summary>
        public void CalcShortLongRatio()
        {
            // Divides SumNetMarketValue by Dynamic_Query under the same guards as
            // CalcMarginLeverageRatio: an undefined operand or a zero divisor yields the sentinel.
            // Example: 30000 over 200000 gives 0.15. The SumNetMarketValue setter runs this
            // method.
            try
            {
                if (this.Dynamic_Query != Define.INT_UNDEFINED && this.SumNetMarketValue != Define.INT_UNDEFINED && this.Dynamic_Query != 0)
                {
                    this.ShortLongRatio = this.SumNetMarketValue / this.Dynamic_Query;
                }
                else
                {
                    this.ShortLongRatio = Define.INT_UNDEFINED;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Uses the same snapshot, account matching and currency conversion as CalcSumMarketValue,
        /// but adds up each matching position's SumNetMarketValue. The total goes into this row's
        /// SumNetMarketValue, whose setter then recomputes ShortLongRatio.
        /// </summary>
        public void CalcNetMarketValue()
        {
            try
            {
                decimal SumAbsMarketValue = 0;

                foreach (PositionData post in Common.list_all_position.ToList())
                {
                    if (this.BrokerID + "-" + this.Account == post.BrokerID + "-" + post.Account)
                    {
                        decimal ExchangeRate = 1;
                        if (post.ExchangeRate != Define.INT_UNDEFINED)
                        {
                            ExchangeRate = post.ExchangeRate;
                        }
                        else
                        {
                            // Same fallback as in CalcSumMarketValue: a rate text that does not
                            // parse becomes 0, so that position contributes nothing.
                            string exchangeRate = Util.GetCurrencyExchangeRate(post.CurrencyToClient + "/" + this.CurrencyToSystem);
                            decimal.TryParse(exchangeRate, out ExchangeRate);
                        }

                        // Positions whose SumNetMarketValue is undefined are skipped. For example,
                        // values 12000 at rate 1 and 3000 at rate 2 add up to 18000.
                        if (post.SumNetMarketValue != Define.INT_UNDEFINED)
                        {
                            SumAbsMarketValue += post.SumNetMarketValue * ExchangeRate;
                        }
                    }
                }

                // The total is assigned once after the loop; if no position matches, the stored
                // total is 0.
                this.SumNetMarketValue = SumAbsMarketValue;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        #region normal rowData
        /// <summary>
        /// Always reads as an empty string; the empty setter lets a binding write to it with no
        /// effect.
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
        /// Account text for display, computed on every read. A name registered in
        /// ToggleButtons.dict_brokerAcc_showName under "BrokerID-Account" takes priority. Otherwise
        /// the text comes from Account alone. The empty setter ignores writes, and the AccountName
        /// and Account setters raise ShowAccount so views re-read it.
        /// </summary>
        public string ShowAccount
        {
            set
            {
            }
            get
            {
                if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(BrokerID + "-" + Account) == true)
                {
                    return ToggleButtons.dict_brokerAcc_showName[BrokerID + "-" + Account];
                }
                else
                {
                    // Accounts that begin with "1998_" or "1999_" are shown whole and never split
                    // on '-'.
                    if (Account.StartsWith("1998_") == true || Account.StartsWith("1999_") == true)
                    {
                        return Account;
                    }
                    else
                    {
                        // Otherwise the piece after the first '-' is shown, up to the next '-'.
                        // "XY-12345" shows "12345" and "A-B-C" shows "B". An Account with no '-',
                        // including the constructor default "", is shown unchanged.
                        string[] split = Account.Split('-');
                        if (split.Length > 1)
                        {
                            return split[1];
                        }
                        else
                        {
                            return Account;
                        }
                    }
                }
            }
        }
       

        public string AccountName
        {
            get
            {
                return this._AccountName;
            }
            set
            {
                // As in every storing setter of this class, an equal value returns early, so no
                // event is raised and no dependent recalculation runs.
                if (value == this._AccountName) return;
                this._AccountName = value;
                this.Notify("AccountName");
                this.Notify("ShowAccount");
            }
        }

        public string LoginID
        {
            get
            {
                return this._LoginID;
            }
            set
            {
                if (value == this._LoginID) return;
                this._LoginID = value;
                this.Notify("LoginID");
            }
        }

        public string BrokerID
        {
            get
            {
                return this._BrokerID;
            }
            set
            {
                if (value == this._BrokerID) return;
                this._BrokerID = value;
                this.Notify("BrokerID");
            }
        }

        public string Account
        {
            get
            {
                return this._Account;
            }
            set
            {
                if (value == this._Account) return;
                this._Account = value;
                // ShowAccount is derived from Account, so its binding is told to re-read as well.
                this.Notify("Account");
                this.Notify("ShowAccount");
            }
        }

        public string UserName
        {
            get
            {
                return this._UserName;
            }
            set
            {
                if (value == this._UserName) return;
                this._UserName = value;
                this.Notify("UserName");
            }
        }

        /// <summary>
        /// Like most decimal figures here, the setter raises only the String name
        /// (BeginningBalanceString), not the raw property name. A binding to the raw decimal is
        /// therefore not told about changes.
        /// </summary>
        public decimal BeginningBalance
        {
            get
            {
                return this._BeginningBalance;
            }
            set
            {
                if (value == this._BeginningBalance) return;
                this._BeginningBalance = value;
                this.Notify("BeginningBalanceString");
            }
        }

        /// <summary>
        /// Display text only. The empty setter means a two-way binding cannot change the figure,
        /// and the getter formats the backing field on every read through DecimalConverttoString,
        /// so Define.INT_UNDEFINED shows as "-".
        /// </summary>
        public string BeginningBalanceString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._BeginningBalance);
            }
        }
        /// <summary>
        /// PreCredit, PreMortgage, Mortgage, Deposit and Withdraw only store the value and refresh
        /// their text; none of them triggers a recalculation.
        /// </summary>
        public decimal PreCredit
        {
            get
            {
                return this._PreCredit;
            }
            set
            {
                if (value == this._PreCredit) return;
                this._PreCredit = value;
                this.Notify("PreCreditString");
            }
        }

        public string PreCreditString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._PreCredit);
            }
        }
        public decimal PreMortgage
        {
            get
            {
                return this._PreMortgage;
            }
            set
            {
                if (value == this._PreMortgage) return;
                this._PreMortgage = value;
                this.Notify("PreMortgageString");
            }
        }

        public string PreMortgageString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._PreMortgage);
            }
        }

        public decimal Mortgage
        {
            get
            {
                return this._Mortgage;
            }
            set
            {
                if (value == this._Mortgage) return;
                this._Mortgage = value;
                this.Notify("MortgageString");
            }
        }

        public string MortgageString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._Mortgage);
            }
        }

        public decimal Deposit
        {
            get
            {
                return this._Deposit;
            }
            set
            {
                if (value == this._Deposit) return;
                this._Deposit = value;
                this.Notify("DepositString");
            }
        }

        public string DepositString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._Deposit);
            }
        }

        public decimal Withdraw
        {
            get
            {
                return this._Withdraw;
            }
            set
            {
                if (value == this._Withdraw) return;
                this._Withdraw = value;
                this.Notify("WithdrawString");
            }
        }

        public string WithdrawString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._Withdraw);
            }
        }

        /// <summary>
        /// Besides refreshing its text, a change runs CalcDynamic and then CalculateEquity and
        /// CalculateSumEquity, because Equity and SumEquity are both built from EndingBalance.
        /// </summary>
        public decimal EndingBalance
        {
            get
            {
                return this._EndingBalance;
            }
            set
            {
                if (value == this._EndingBalance) return;
                this._EndingBalance = value;
                this.Notify("EndingBalanceString");
                this.CalcDynamic();
                this.CalculateEquity();
                this.CalculateSumEquity();
            }
        }

        public string EndingBalanceString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._EndingBalance);
            }
        }

        /// <summary>
        /// Raises both the text and the raw name, then runs CalcDynamic and CalcOTEnPL, in that
        /// order.
        /// </summary>
        public decimal GrossPL
        {
            get
            {
                return this._GrossPL;
            }
            set
            {
                if (value == this._GrossPL) return;
                this._GrossPL = value;
                this.Notify("GrossPLString");
                this.Notify("GrossPL");
                this.CalcDynamic();
                this.CalcOTEnPL();
            }
        }

        public string GrossPLString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._GrossPL);
            }
        }

        /// <summary>
        /// Raises its text and raw names but starts no recalculation.
        /// </summary>
        public decimal GrossOptionPL
        {
            get
            {
                return this._GrossOptionPL;
            }
            set
            {
                if (value == this._GrossOptionPL) return;
                this._GrossOptionPL = value;
                this.Notify("GrossOptionPLString");
                this.Notify("GrossOptionPL");
            }
        }

        public string GrossOptionPLString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._GrossOptionPL);
            }
        }
        /// <summary>
        /// OpenTradeEquity is the second input of Equity and SumEquity alongside EndingBalance. A
        /// change therefore runs CalcDynamic, CalcOTEnPL, CalculateEquity and CalculateSumEquity,
        /// in that order.
        /// </summary>
        public decimal OpenTradeEquity
        {
            get
            {
                return this._OpenTradeEquity;
            }
            set
            {
                if (value == this._OpenTradeEquity) return;
                this._OpenTradeEquity = value;
                this.Notify("OpenTradeEquity");
                this.Notify("OpenTradeEquityString");
                this.CalcDynamic();
                this.CalcOTEnPL();
                this.CalculateEquity();
                this.CalculateSumEquity();
            }
        }

        public string BondNetMarketValueString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._BondNetMarketValue);
            }
        }

        /// <summary>
        /// BondNetMarketValue and GrossAssetValue raise both their raw and text names and start no
        /// recalculation.
        /// </summary>
        public decimal BondNetMarketValue
        {
            get
            {
                return this._BondNetMarketValue;
            }
            set
            {
                if (value == this._BondNetMarketValue) return;
                this._BondNetMarketValue = value;
                this.Notify("BondNetMarketValue");
                this.Notify("BondNetMarketValueString");
            }
        }

        public string GrossAssetValueString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._GrossAssetValue);
            }
        }

        public decimal GrossAssetValue
        {
            get
            {
                return this._GrossAssetValue;
            }
            set
            {
                if (value == this._GrossAssetValue) return;
                this._GrossAssetValue = value;
                this.Notify("GrossAssetValue");
                this.Notify("GrossAssetValueString");
            }
        }

        /// <summary>
        /// The SH and SZ purchase-limit figures and StockMarketValue start at Define.INT_UNDEFINED,
        /// so their texts show "-" until set. Their setters raise both the raw and text names, and
        /// NotifyAll does not cover them.
        /// </summary>
        public decimal SHPurchaseLimitAmt
        {
            get
            {
                return this._SHPurchaseLimitAmt;
            }
            set
            {
                if (value == this._SHPurchaseLimitAmt) return;
                this._SHPurchaseLimitAmt = value;
                this.Notify("SHPurchaseLimitAmt");
                this.Notify("SHPurchaseLimitAmtString");
            }
        }
        public string SHPurchaseLimitAmtString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SHPurchaseLimitAmt);
            }
        }
        public decimal SHPurchaseLimitAmtRest
        {
            get
            {
                return this._SHPurchaseLimitAmtRest;
            }
            set
            {
                if (value == this._SHPurchaseLimitAmtRest) return;
                this._SHPurchaseLimitAmtRest = value;
                this.Notify("SHPurchaseLimitAmtRest");
                this.Notify("SHPurchaseLimitAmtRestString");
            }
        }
        public string SHPurchaseLimitAmtRestString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SHPurchaseLimitAmtRest);
            }
        }
        public decimal SZPurchaseLimitAmt
        {
            get
            {
                return this._SZPurchaseLimitAmt;
            }
            set
            {
                if (value == this._SZPurchaseLimitAmt) return;
                this._SZPurchaseLimitAmt = value;
                this.Notify("SZPurchaseLimitAmt");
                this.Notify("SZPurchaseLimitAmtString");
            }
        }
        public string SZPurchaseLimitAmtString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SZPurchaseLimitAmt);
            }
        }
        public decimal SZPurchaseLimitAmtRest
        {
            get
            {
                return this._SZPurchaseLimitAmtRest;
            }
            set
            {
                if (value == this._SZPurchaseLimitAmtRest) return;
                this._SZPurchaseLimitAmtRest = value;
                this.Notify("SZPurchaseLimitAmtRest");
                this.Notify("SZPurchaseLimitAmtRestString");
            }
        }
        public string SZPurchaseLimitAmtRestString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SZPurchaseLimitAmtRest);
            }
        }
        public decimal StockMarketValue
        {
            get
            {
                return this._StockMarketValue;
            }
            set
            {
                if (value == this._StockMarketValue) return;
                this._StockMarketValue = value;
                this.Notify("StockMarketValue");
                this.Notify("StockMarketValueString");
            }
        }
        public string StockMarketValueString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._StockMarketValue);
            }
        }
        public string OpenTradeEquityString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._OpenTradeEquity);
            }
        }

        /// <summary>
        /// Runs CalcDynamic and CalcOTEnPL like OpenTradeEquity, but it is not an input to Equity
        /// or SumEquity.
        /// </summary>
        public decimal OpenTradeEquityFuture
        {
            get
            {
                return this._OpenTradeEquityFuture;
            }
            set
            {
                if (value == this._OpenTradeEquityFuture) return;
                this._OpenTradeEquityFuture = value;
                this.Notify("OpenTradeEquityFuture");
                this.Notify("OpenTradeEquityFutureString");
                this.CalcDynamic();
                this.CalcOTEnPL();
            }
        }

        public string OpenTradeEquityFutureString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._OpenTradeEquityFuture);
            }
        }
        /// <summary>
        /// Commission, OptionPremium and CashIn each run CalcDynamic after refreshing their text.
        /// </summary>
        public decimal Commission
        {
            get
            {
                return this._Commission;
            }
            set
            {
                if (value == this._Commission) return;
                this._Commission = value;
                this.Notify("CommissionString");
                this.CalcDynamic();
            }
        }

        public string CommissionString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._Commission);
            }
        }
        /// <summary>
        /// A change re-runs UpdateRisk straight away, since CurrMargin is one of its two inputs, so
        /// the Risk text follows the new margin. UpdateRefRisk and CalcExcessEquity then run.
        /// </summary>
        public decimal CurrMargin
        {
            get
            {
                return this._CurrMargin;
            }
            set
            {
                if (value == this._CurrMargin) return;
                this._CurrMargin = value;
                this.Notify("CurrMarginString");
                this.UpdateRisk();
                this.UpdateRefRisk();
                this.CalcExcessEquity();
            }
        }

        public string CurrMarginString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._CurrMargin);
            }
        }

        /// <summary>
        /// UsedMargin is independent of CurrMargin here: it only stores the value, refreshes its
        /// text, and feeds no calculation.
        /// </summary>
        public decimal UsedMargin
        {
            get
            {
                return this._UsedMargin;
            }
            set
            {
                if (value == this._UsedMargin) return;
                this._UsedMargin = value;
                this.Notify("UsedMarginString");
            }
        }

        public string UsedMarginString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._UsedMargin);
            }
        }

        /// <summary>
        /// FrozenMargin, FrozenCommission, FrozenCash, Credit and DeliveryMargin each call
        /// CalcExcessEquity after refreshing their text.
        /// </summary>
        public decimal FrozenMargin
        {
            get
            {
                return this._FrozenMargin;
            }
            set
            {
                if (value == this._FrozenMargin) return;
                this._FrozenMargin = value;
                this.Notify("FrozenMarginString");
                this.CalcExcessEquity();
            }
        }

        public string FrozenMarginString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._FrozenMargin);
            }
        }

        public decimal FrozenCommission
        {
            get
            {
                return this._FrozenCommission;
            }
            set
            {
                if (value == this._FrozenCommission) return;
                this._FrozenCommission = value;
                this.Notify("FrozenCommissionString");
                this.CalcExcessEquity();
            }
        }

        public string FrozenCommissionString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._FrozenCommission);
            }
        }

        public decimal OptionPremium
        {
            get
            {
                return this._OptionPremium;
            }
            set
            {
                if (value == this._OptionPremium) return;
                this._OptionPremium = value;
                this.Notify("OptionPremiumString");
                this.CalcDynamic();
            }
        }

        public string OptionPremiumString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._OptionPremium);
            }
        }

        public decimal FrozenCash
        {
            get
            {
                return this._FrozenCash;
            }
            set
            {
                if (value == this._FrozenCash) return;
                this._FrozenCash = value;
                this.Notify("FrozenCashString");
                this.CalcExcessEquity();
            }
        }

        public string FrozenCashString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._FrozenCash);
            }
        }

        public decimal Credit
        {
            get
            {
                return this._Credit;
            }
            set
            {
                if (value == this._Credit) return;
                this._Credit = value;
                this.Notify("CreditString");
                this.CalcExcessEquity();
            }
        }

        public string CreditString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._Credit);
            }
        }

        /// <summary>
        /// ExcessEquity and ExcessEquity_Query are separate figures with separate texts; a setter
        /// of one does not update the other.
        /// </summary>
        public decimal ExcessEquity
        {
            get
            {
                return this._ExcessEquity;
            }
            set
            {
                if (value == this._ExcessEquity) return;
                this._ExcessEquity = value;
                this.Notify("ExcessEquityString");
            }
        }

        public string ExcessEquityString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._ExcessEquity);
            }
        }

        public decimal ExcessEquity_Query
        {
            get
            {
                return this._ExcessEquity_Query;
            }
            set
            {
                if (value == this._ExcessEquity_Query) return;
                this._ExcessEquity_Query = value;
                this.Notify("ExcessEquity_QueryString");
            }
        }

        public string ExcessEquity_QueryString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._ExcessEquity_Query);
            }
        }

        /// <summary>
        /// ReserveBalance, WithdrawQuota and PreMargin only store the value and refresh their text.
        /// </summary>
        public decimal ReserveBalance
        {
            get
            {
                return this._ReserveBalance;
            }
            set
            {
                if (value == this._ReserveBalance) return;
                this._ReserveBalance = value;
                this.Notify("ReserveBalanceString");
            }
        }

        public string ReserveBalanceString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._ReserveBalance);
            }
        }

        public decimal WithdrawQuota
        {
            get
            {
                return this._WithdrawQuota;
            }
            set
            {
                if (value == this._WithdrawQuota) return;
                this._WithdrawQuota = value;
                this.Notify("WithdrawQuotaString");
            }
        }

        public string WithdrawQuotaString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._WithdrawQuota);
            }
        }

        public decimal PreMargin
        {
            get
            {
                return this._PreMargin;
            }
            set
            {
                if (value == this._PreMargin) return;
                this._PreMargin = value;
                this.Notify("PreMarginString");
            }
        }

        public string PreMarginString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._PreMargin);
            }
        }

        /// <summary>
        /// A change re-runs UpdateRisk, since Dynamic is its other input, and then
        /// CalcNetLiquidityValue and CalcExcessEquity. It does not touch the two ratios, which
        /// divide by Dynamic_Query instead.
        /// </summary>
        public decimal Dynamic
        {
            get
            {
                return this._Dynamic;
            }
            set
            {
                if (value == this._Dynamic) return;
                this._Dynamic = value;
                this.Notify("DynamicString");
                this.UpdateRisk();
                this.CalcNetLiquidityValue();
                this.CalcExcessEquity();
            }
        }

        public string DynamicString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._Dynamic);
            }
        }

        /// <summary>
        /// Setting this raises only its text. MarginLeverageRatio and ShortLongRatio pick up a new
        /// Dynamic_Query the next time SumMarketValue or SumNetMarketValue changes, or when their
        /// Calc methods are called directly.
        /// </summary>
        public decimal Dynamic_Query
        {
            get
            {
                return this._Dynamic_Query;
            }
            set
            {
                if (value == this._Dynamic_Query) return;
                this._Dynamic_Query = value;
                this.Notify("Dynamic_QueryString");
            }
        }

        public string Dynamic_QueryString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._Dynamic_Query);
            }
        }

        /// <summary>
        /// Holds finished text such as "25.00%" written by UpdateRisk; string equality decides
        /// whether PropertyChanged("Risk") fires. Before the first UpdateRisk the value is null.
        /// </summary>
        public string Risk
        {
            get
            {
                return this._Risk;
            }
            set
            {
                if (value == this._Risk) return;
                this._Risk = value;
                this.Notify("Risk");
            }
        }

        /// <summary>
        /// The setter raises RefRiskString, which formats this value on read.
        /// </summary>
        public decimal RefRisk
        {
            get
            {
                return this._RefRisk;
            }
            set
            {
                if (value == this._RefRisk) return;
                this._RefRisk = value;
                this.Notify("RefRiskString");
            }
        }

        /// <summary>
        /// Formats RefRisk with "F2" plus a percent sign, so 12.3456 shows "12.35%". Unlike
        /// DecimalConverttoString it does not map Define.INT_UNDEFINED to "-".
        /// </summary>
        public string RefRiskString
        {
            set
            {
            }
            get
            {
                return (this._RefRisk).ToString("F2") + "%";
            }
        }

        /// <summary>
        /// Defaults to "-" through the constructor. It is the position-side half of no lookup here,
        /// but it is the fallback currency in the FloatProfitForOptionTrader push key.
        /// </summary>
        public string CurrencyToClient
        {
            get
            {
                return this._CurrencyToClient;
            }
            set
            {
                if (value == this._CurrencyToClient) return;
                this._CurrencyToClient = value;
                this.Notify("CurrencyToClient");
            }
        }

        /// <summary>
        /// Serves as the target half of the currency pair in both market-value sums and as the
        /// first choice for the push key in FloatProfitForOptionTrader.
        /// </summary>
        public string CurrencyToSystem
        {
            get
            {
                return this._CurrencyToSystem;
            }
            set
            {
                if (value == this._CurrencyToSystem) return;
                this._CurrencyToSystem = value;
                this.Notify("CurrencyToSystem");
            }
        }

        public string AccountType
        {
            get
            {
                return this._AccountType;
            }
            set
            {
                if (value == this._AccountType) return;
                this._AccountType = value;
                this.Notify("AccountType");
            }
        }

        public decimal CashIn
        {
            get
            {
                return this._CashIn;
            }
            set
            {
                if (value == this._CashIn) return;
                this._CashIn = value;
                this.Notify("CashInString");
                this.CalcDynamic();
            }
        }

        public string CashInString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._CashIn);
            }
        }

        /// <summary>
        /// Raises both the raw and text names and starts no recalculation itself.
        /// </summary>
        public decimal OTEnPL
        {
            get
            {
                return this._OTEnPL;
            }
            set
            {
                if (value == this._OTEnPL) return;
                this._OTEnPL = value;
                this.Notify("OTEnPL");
                this.Notify("OTEnPLString");
            }
        }

        public string OTEnPLString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._OTEnPL);
            }
        }

        /// <summary>
        /// A change runs UpdateRefRisk after refreshing its text.
        /// </summary>
        public decimal NetLiquidityValue
        {
            get
            {
                return this._NetLiquidityValue;
            }
            set
            {
                if (value == this._NetLiquidityValue) return;
                this._NetLiquidityValue = value;
                this.Notify("NetLiquidityValueString");
                this.UpdateRefRisk();
            }
        }

        public string NetLiquidityValueString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._NetLiquidityValue);
            }
        }

        /// <summary>
        /// Explicitly starts at 0 rather than the sentinel. A change runs CalcNetLiquidityValue.
        /// </summary>
        public decimal MVO
        {
            get
            {
                return this._MVO;
            }
            set
            {
                if (value == this._MVO) return;
                this._MVO = value;
                this.Notify("MVOString");
                this.CalcNetLiquidityValue();
            }
        }

        public string MVOString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._MVO);
            }
        }

        /// <summary>
        /// A change runs CalcNetLiquidityValue and then CalcDynamic, in that order.
        /// </summary>
        public decimal MVS
        {
            get
            {
                return this._MVS;
            }
            set
            {
                if (value == this._MVS) return;
                this._MVS = value;
                this.Notify("MVSString");
                this.CalcNetLiquidityValue();
                this.CalcDynamic();
            }
        }

        public string MVSString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._MVS);
            }
        }

        public decimal DeliveryMargin
        {
            get
            {
                return this._DeliveryMargin;
            }
            set
            {
                if (value == this._DeliveryMargin) return;
                this._DeliveryMargin = value;
                this.Notify("DeliveryMarginString");
                this.CalcExcessEquity();
            }
        }

        public string DeliveryMarginString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._DeliveryMargin);
            }
        }

        /// <summary>
        /// The fund-mortgage and special-product figures from here down only store the value and
        /// raise their text names; none of them triggers a recalculation.
        /// </summary>
        public decimal PreFundMortgageIn
        {
            get
            {
                return this._PreFundMortgageIn;
            }
            set
            {
                if (value == this._PreFundMortgageIn) return;
                this._PreFundMortgageIn = value;
                this.Notify("PreFundMortgageInString");
            }
        }

        public decimal PreFundMortgageOut
        {
            get
            {
                return this._PreFundMortgageOut;
            }
            set
            {
                if (value == this._PreFundMortgageOut) return;
                this._PreFundMortgageOut = value;
                this.Notify("PreFundMortgageOutString");
            }
        }

        public decimal FundMortgageIn
        {
            get
            {
                return this._FundMortgageIn;
            }
            set
            {
                if (value == this._FundMortgageIn) return;
                this._FundMortgageIn = value;
                this.Notify("FundMortgageInString");
            }
        }

        public decimal FundMortgageOut
        {
            get
            {
                return this._FundMortgageOut;
            }
            set
            {
                if (value == this._FundMortgageOut) return;
                this._FundMortgageOut = value;
                this.Notify("FundMortgageOutString");
            }
        }

        public decimal FundMortgageAvailable
        {
            get
            {
                return this._FundMortgageAvailable;
            }
            set
            {
                if (value == this._FundMortgageAvailable) return;
                this._FundMortgageAvailable = value;
                this.Notify("FundMortgageAvailableString");
            }
        }

        public decimal MortgageableFund
        {
            get
            {
                return this._MortgageableFund;
            }
            set
            {
                if (value == this._MortgageableFund) return;
                this._MortgageableFund = value;
                this.Notify("MortgageableFundString");
            }
        }

        public decimal SpecProductMargin
        {
            get
            {
                return this._SpecProductMargin;
            }
            set
            {
                if (value == this._SpecProductMargin) return;
                this._SpecProductMargin = value;
                this.Notify("SpecProductMarginString");
            }
        }

        public decimal SpecProductFrozenMargin
        {
            get
            {
                return this._SpecProductFrozenMargin;
            }
            set
            {
                if (value == this._SpecProductFrozenMargin) return;
                this._SpecProductFrozenMargin = value;
                this.Notify("SpecProductFrozenMarginString");
            }
        }

        public decimal SpecProductCommission
        {
            get
            {
                return this._SpecProductCommission;
            }
            set
            {
                if (value == this._SpecProductCommission) return;
                this._SpecProductCommission = value;
                this.Notify("SpecProductCommissionString");
            }
        }

        public decimal SpecProductFrozenCommission
        {
            get
            {
                return this._SpecProductFrozenCommission;
            }
            set
            {
                if (value == this._SpecProductFrozenCommission) return;
                this._SpecProductFrozenCommission = value;
                this.Notify("SpecProductFrozenCommissionString");
            }
        }

        public decimal SpecProductPositionProfit
        {
            get
            {
                return this._SpecProductPositionProfit;
            }
            set
            {
                if (value == this._SpecProductPositionProfit) return;
                this._SpecProductPositionProfit = value;
                this.Notify("SpecProductPositionProfitString");
            }
        }

        public decimal SpecProductCloseProfit
        {
            get
            {
                return this._SpecProductCloseProfit;
            }
            set
            {
                if (value == this._SpecProductCloseProfit) return;
                this._SpecProductCloseProfit = value;
                this.Notify("SpecProductCloseProfitString");
            }
        }

        public decimal SpecProductPositionProfitByAlg
        {
            get
            {
                return this._SpecProductPositionProfitByAlg;
            }
            set
            {
                if (value == this._SpecProductPositionProfitByAlg) return;
                this._SpecProductPositionProfitByAlg = value;
                this.Notify("SpecProductPositionProfitByAlgString");
            }
        }

        public decimal SpecProductExchangeMargin
        {
            get
            {
                return this._SpecProductExchangeMargin;
            }
            set
            {
                if (value == this._SpecProductExchangeMargin) return;
                this._SpecProductExchangeMargin = value;
                this.Notify("SpecProductExchangeMarginString");
            }
        }

        /// <summary>
        /// The matching text properties for the fund-mortgage and special-product figures follow,
        /// each formatting its field on read.
        /// </summary>
        public string PreFundMortgageInString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._PreFundMortgageIn);
            }
        }

        public string PreFundMortgageOutString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._PreFundMortgageOut);
            }
        }

        public string FundMortgageInString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._FundMortgageIn);
            }
        }

        public string FundMortgageOutString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._FundMortgageOut);
            }
        }

        public string FundMortgageAvailableString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._FundMortgageAvailable);
            }
        }

        public string MortgageableFundString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._MortgageableFund);
            }
        }

        public string SpecProductMarginString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SpecProductMargin);
            }
        }

        public string SpecProductFrozenMarginString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SpecProductFrozenMargin);
            }
        }

        public string SpecProductCommissionString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SpecProductCommission);
            }
        }

        public string SpecProductFrozenCommissionString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SpecProductFrozenCommission);
            }
        }

        public string SpecProductPositionProfitString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SpecProductPositionProfit);
            }
        }

        public string SpecProductCloseProfitString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SpecProductCloseProfit);
            }
        }

        public string SpecProductPositionProfitByAlgString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SpecProductPositionProfitByAlg);
            }
        }

        public string SpecProductExchangeMarginString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SpecProductExchangeMargin);
            }
        }

        /// <summary>
        /// Raises its own name on change; the default set by the field initializer is Collapsed.
        /// </summary>
        public Visibility MultipleCurrencyVisibility
        {
            get
            {
                return this._MultipleCurrencyVisibility;
            }
            set
            {
                if (value == this._MultipleCurrencyVisibility) return;
                this._MultipleCurrencyVisibility = value;
                this.Notify("MultipleCurrencyVisibility");
            }
        }

        /// <summary>
        /// Compared by reference, so assigning a different BitmapImage object raises ExpandImage
        /// even when it shows the same picture.
        /// </summary>
        public BitmapImage ExpandImage
        {
            get
            {
                return this._ExpandImage;
            }
            set
            {
                if (value == this._ExpandImage) return;
                this._ExpandImage = value;
                this.Notify("ExpandImage");
            }
        }

        /// <summary>
        /// TransactDate, ExchangeRate, CurrencyConversionRate and TransactTime are plain strings
        /// stored as given. The ExchangeRate here is text and is not read by the market-value sums,
        /// which use each position's own rate.
        /// </summary>
        public string TransactDate
        {
            get
            {
                return this._TransactDate;
            }
            set
            {
                if (value == this._TransactDate) return;
                this._TransactDate = value;
                this.Notify("TransactDate");
            }
        }
        public string ExchangeRate
        {
            get
            {
                return this._ExchangeRate;
            }
            set
            {
                if (value == this._ExchangeRate) return;
                this._ExchangeRate = value;
                this.Notify("ExchangeRate");
            }
        }
        public string CurrencyConversionRate
        {
            get
            {
                return this._CurrencyConversionRate;
            }
            set
            {
                if (value == this._CurrencyConversionRate) return;
                this._CurrencyConversionRate = value;
                this.Notify("CurrencyConversionRate");
            }
        }
        public string TransactTime
        {
            get
            {
                return this._TransactTime;
            }
            set
            {
                if (value == this._TransactTime) return;
                this._TransactTime = value;
                this.Notify("TransactTime");
            }
        }

        /// <summary>
        /// Changing OB also raises OBString, because that text is looked up from it.
        /// </summary>
        public string OB
        {
            get
            {
                return this._OB;
            }
            set
            {
                if (value == this._OB) return;
                this._OB = value;
                this.Notify("OB");
                this.Notify("OBString");
            }
        }

        /// <summary>
        /// Computed on each read, not cached.
        /// </summary>
        public string OBString
        {
            set
            {
            }
            get
            {
                // Builds the resource key "MarginTC.k86." followed by OB, asks Func.GetResource
                // for it with "" as the second argument, and calls ToString on what comes back.
                return Func.GetResource("MarginTC.k86." + OB, "").ToString();

            }

        }

        /// <summary>
        /// The figures from here through RiskInterests_Night only store the value and raise their
        /// text name. The exceptions are the two option net market values, which feed SumEquity.
        /// </summary>
        public decimal ConvertedAccountValueAtMkt
        {
            get
            {
                return this._ConvertedAccountValueAtMkt;
            }
            set
            {
                if (value == this._ConvertedAccountValueAtMkt) return;
                this._ConvertedAccountValueAtMkt = value;
                this.Notify("ConvertedAccountValueAtMktString");
            }
        }
        public decimal NetPL
        {
            get
            {
                return this._NetPL;
            }
            set
            {
                if (value == this._NetPL) return;
                this._NetPL = value;
                this.Notify("NetPLString");
            }
        }
        public decimal ExchangeClearinigFee
        {
            get
            {
                return this._ExchangeClearinigFee;
            }
            set
            {
                if (value == this._ExchangeClearinigFee) return;
                this._ExchangeClearinigFee = value;
                this.Notify("ExchangeClearinigFeeString");
            }
        }
        public decimal UPLForOptions
        {
            get
            {
                return this._UPLForOptions;
            }
            set
            {
                if (value == this._UPLForOptions) return;
                this._UPLForOptions = value;
                this.Notify("UPLForOptionsString");
            }
        }
        public decimal ExerciseIncome
        {
            get
            {
                return this._ExerciseIncome;
            }
            set
            {
                if (value == this._ExerciseIncome) return;
                this._ExerciseIncome = value;
                this.Notify("ExerciseIncomeString");
            }
        }
        /// <summary>
        /// Normally written by CalculateEquity; a direct assignment is overwritten the next time
        /// EndingBalance or OpenTradeEquity changes.
        /// </summary>
        public decimal Equity
        {
            get
            {
                return this._Equity;
            }
            set
            {
                if (value == this._Equity) return;
                this._Equity = value;
                this.Notify("EquityString");
            }
        }
        /// <summary>
        /// Part of SumEquity, so a change re-runs CalculateSumEquity after refreshing the text.
        /// </summary>
        public decimal LongOptionNetMarketValue
        {
            get
            {
                return this._LongOptionNetMarketValue;
            }
            set
            {
                if (value == this._LongOptionNetMarketValue) return;
                this._LongOptionNetMarketValue = value;
                this.Notify("LongOptionNetMarketValueString");
                this.CalculateSumEquity();
            }
        }
        /// <summary>
        /// Also part of SumEquity; a change re-runs CalculateSumEquity.
        /// </summary>
        public decimal ShortOptionNetMarketValue
        {
            get
            {
                return this._ShortOptionNetMarketValue;
            }
            set
            {
                if (value == this._ShortOptionNetMarketValue) return;
                this._ShortOptionNetMarketValue = value;
                this.Notify("ShortOptionNetMarketValueString");
                this.CalculateSumEquity();
            }
        }
        /// <summary>
        /// Normally written by CalculateSumEquity; a direct assignment is overwritten the next time
        /// one of its four inputs changes.
        /// </summary>
        public decimal SumEquity
        {
            get
            {
                return this._SumEquity;
            }
            set
            {
                if (value == this._SumEquity) return;
                this._SumEquity = value;
                this.Notify("SumEquityString");
            }
        }
        public decimal MarginExcess
        {
            get
            {
                return this._MarginExcess;
            }
            set
            {
                if (value == this._MarginExcess) return;
                this._MarginExcess = value;
                this.Notify("MarginExcessString");
            }
        }
        public decimal AdjustedEquity
        {
            get
            {
                return this._AdjustedEquity;
            }
            set
            {
                if (value == this._AdjustedEquity) return;
                this._AdjustedEquity = value;
                this.Notify("AdjustedEquityString");
            }
        }
        public decimal MarginDeficit
        {
            get
            {
                return this._MarginDeficit;
            }
            set
            {
                if (value == this._MarginDeficit) return;
                this._MarginDeficit = value;
                this.Notify("MarginDeficitString");
            }
        }
        public decimal BrokerageFee
        {
            get
            {
                return this._BrokerageFee;
            }
            set
            {
                if (value == this._BrokerageFee) return;
                this._BrokerageFee = value;
                this.Notify("BrokerageFeeString");
            }
        }
        public decimal CashActivity
        {
            get
            {
                return this._CashActivity;
            }
            set
            {
                if (value == this._CashActivity) return;
                this._CashActivity = value;
                this.Notify("CashActivityString");
            }
        }
        public decimal OptionNetMarketValue
        {
            get
            {
                return this._OptionNetMarketValue;
            }
            set
            {
                if (value == this._OptionNetMarketValue) return;
                this._OptionNetMarketValue = value;
                this.Notify("OptionNetMarketValueString");
            }
        }

        public decimal AccountValueAtMarket
        {
            get
            {
                return this._AccountValueAtMarket;
            }
            set
            {
                if (value == this._AccountValueAtMarket) return;
                this._AccountValueAtMarket = value;
                this.Notify("AccountValueAtMarketString");
            }
        }

        /// <summary>
        /// Only stores the value and raises InitialMarginRequirementString.
        /// </summary>
        public decimal InitialMarginRequirement
        {
            get
            {
                return this._InitialMarginRequirement;
            }
            set
            {
                if (value == this._InitialMarginRequirement) return;
                this._InitialMarginRequirement = value;
                this.Notify("InitialMarginRequirementString");
            }
        }

        /// <summary>
        /// PreDeposit, the exchange margins, income, interest, day-trade and EFTX margins only
        /// store the value and refresh their text.
        /// </summary>
        public decimal PreDeposit
        {
            get
            {
                return this._PreDeposit;
            }
            set
            {
                if (value == this._PreDeposit) return;
                this._PreDeposit = value;
                this.Notify("PreDepositString");
            }
        }
        public decimal ExchangeMargin
        {
            get
            {
                return this._ExchangeMargin;
            }
            set
            {
                if (value == this._ExchangeMargin) return;
                this._ExchangeMargin = value;
                this.Notify("ExchangeMarginString");
            }
        }

        public decimal ExchangeDeliveryMargin
        {
            get
            {
                return this._ExchangeDeliveryMargin;
            }
            set
            {
                if (value == this._ExchangeDeliveryMargin) return;
                this._ExchangeDeliveryMargin = value;
                this.Notify("ExchangeDeliveryMarginString");
            }
        }

        public decimal IncomeBalance
        {
            get
            {
                return this._IncomeBalance;
            }
            set
            {
                if (value == this._IncomeBalance) return;
                this._IncomeBalance = value;
                this.Notify("IncomeBalanceString");
            }
        }
        public decimal InterestBase
        {
            get
            {
                return this._InterestBase;
            }
            set
            {
                if (value == this._InterestBase) return;
                this._InterestBase = value;
                this.Notify("InterestBaseString");
            }
        }
        public decimal Interest
        {
            get
            {
                return this._Interest;
            }
            set
            {
                if (value == this._Interest) return;
                this._Interest = value;
                this.Notify("InterestString");
            }
        }
        public decimal DayTradeMargin
        {
            get
            {
                return this._DayTradeMargin;
            }
            set
            {
                if (value == this._DayTradeMargin) return;
                this._DayTradeMargin = value;
                this.Notify("DayTradeMarginString");
            }
        }
        public decimal EFTXMargin
        {
            get
            {
                return this._EFTXMargin;
            }
            set
            {
                if (value == this._EFTXMargin) return;
                this._EFTXMargin = value;
                this.Notify("EFTXMarginString");
            }
        }

        /// <summary>
        /// WithholdPremiun and the night-session figures below store the value and raise their text
        /// names, which NotifyAll also lists.
        /// </summary>
        public decimal WithholdPremiun
        {
            get
            {
                return this._WithholdPremiun;
            }
            set
            {
                if (value == this._WithholdPremiun) return;
                this._WithholdPremiun = value;
                this.Notify("WithholdPremiunString");
            }
        }

        public decimal PreTotalEquity
        {
            get
            {
                return this._PreTotalEquity;
            }
            set
            {
                if (value == this._PreTotalEquity) return;
                this._PreTotalEquity = value;
                this.Notify("PreTotalEquityString");
            }
        }

        public decimal ToatlRiskInterests_Night
        {
            get
            {
                return this._ToatlRiskInterests_Night;
            }
            set
            {
                if (value == this._ToatlRiskInterests_Night) return;
                this._ToatlRiskInterests_Night = value;
                this.Notify("ToatlRiskInterests_NightString");
            }
        }

        public decimal OpenFutureEquity_Night
        {
            get
            {
                return this._OpenFutureEquity_Night;
            }
            set
            {
                if (value == this._OpenFutureEquity_Night) return;
                this._OpenFutureEquity_Night = value;
                this.Notify("OpenFutureEquity_NightString");
            }
        }

        public decimal RiskInterests_Night
        {
            get
            {
                return this._RiskInterests_Night;
            }
            set
            {
                if (value == this._RiskInterests_Night) return;
                this._RiskInterests_Night = value;
                this.Notify("RiskInterests_NightString");
            }
        }

        /// <summary>
        /// MsgEquity, MsgExcessEquity, MaintenanceMarginRequirement, MsgTotalEquity and MarginLevel
        /// raise only their raw names and have no text counterparts here.
        /// </summary>
        public decimal MsgEquity
        {
            get
            {
                return this._MsgEquity;
            }
            set
            {
                if (value == this._MsgEquity) return;
                this._MsgEquity = value;
                this.Notify("MsgEquity");
            }
        }
        public decimal MsgExcessEquity
        {
            get
            {
                return this._MsgExcessEquity;
            }
            set
            {
                if (value == this._MsgExcessEquity) return;
                this._MsgExcessEquity = value;
                this.Notify("MsgExcessEquity");
            }
        }
        public decimal MaintenanceMarginRequirement
        {
            get
            {
                return this._MaintenanceMarginRequirement;
            }
            set
            {
                if (value == this._MaintenanceMarginRequirement) return;
                this._MaintenanceMarginRequirement = value;
                this.Notify("MaintenanceMarginRequirement");
            }
        }
        public decimal MsgTotalEquity
        {
            get
            {
                return this._MsgTotalEquity;
            }
            set
            {
                if (value == this._MsgTotalEquity) return;
                this._MsgTotalEquity = value;
                this.Notify("MsgTotalEquity");
            }
        }

        /// <summary>
        /// Independent of the Risk text: UpdateRisk writes Risk and never MarginLevel.
        /// </summary>
        public decimal MarginLevel
        {
            get
            {
                return this._MarginLevel;
            }
            set
            {
                if (value == this._MarginLevel) return;
                this._MarginLevel = value;
                this.Notify("MarginLevel");
            }
        }

        /// <summary>
        /// AvailableAmount and RiskRate raise both their raw and text names. RiskRateString appends
        /// a percent sign to the formatted value.
        /// </summary>
        public decimal AvailableAmount
        {
            get
            {
                return this._AvailableAmount;
            }
            set
            {
                if (value == this._AvailableAmount) return;
                this._AvailableAmount = value;
                this.Notify("AvailableAmount");
                this.Notify("AvailableAmountString");
            }
        }

        public decimal RiskRate
        {
            get
            {
                return this._RiskRate;
            }
            set
            {
                if (value == this._RiskRate) return;
                this._RiskRate = value;
                this.Notify("RiskRate");
                this.Notify("RiskRateString");
            }
        }

        /// <summary>
        /// Normally written by CalcShortLongRatio; Define.INT_UNDEFINED marks a ratio that could
        /// not be computed, and its text then shows "-".
        /// </summary>
        public decimal ShortLongRatio
        {
            get
            {
                return this._ShortLongRatio;
            }
            set
            {
                if (value == this._ShortLongRatio) return;
                this._ShortLongRatio = value;
                this.Notify("ShortLongRatioString");
            }
        }

        /// <summary>
        /// Normally written by CalcMarginLeverageRatio, with the same sentinel meaning as
        /// ShortLongRatio.
        /// </summary>
        public decimal MarginLeverageRatio
        {
            get
            {
                return this._MarginLeverageRatio;
            }
            set
            {
                if (value == this._MarginLeverageRatio) return;
                this._MarginLeverageRatio = value;
                this.Notify("MarginLeverageRatioString");
            }
        }
        /// <summary>
        /// Written by CalcSumMarketValue. Every change re-runs CalcMarginLeverageRatio, so the
        /// ratio follows the latest total without a separate call.
        /// </summary>
        public decimal SumMarketValue
        {
            get
            {
                return this._SumMarketValue;
            }
            set
            {
                if (value == this._SumMarketValue) return;
                this._SumMarketValue = value;
                this.Notify("SumMarketValueString");
                this.CalcMarginLeverageRatio();
            }
        }

        /// <summary>
        /// Written by CalcNetMarketValue. Every change re-runs CalcShortLongRatio.
        /// </summary>
        public decimal SumNetMarketValue
        {
            get
            {
                return this._SumNetMarketValue;
            }
            set
            {
                if (value == this._SumNetMarketValue) return;
                this._SumNetMarketValue = value;
                this.Notify("SumNetMarketValueString");
                this.CalcShortLongRatio();
            }
        }

        /// <summary>
        /// FloatProfitByTrade and FloatProfitByDate start at Define.INT_UNDEFINED and raise both
        /// their text and raw names.
        /// </summary>
        public decimal FloatProfitByTrade
        {
            get
            {
                return this._FloatProfitByTrade;
            }
            set
            {
                if (value == this._FloatProfitByTrade) return;
                this._FloatProfitByTrade = value;
                this.Notify("FloatProfitByTradeString");
                this.Notify("FloatProfitByTrade");
            }
        }

        public decimal FloatProfitByDate
        {
            get
            {
                return this._FloatProfitByDate;
            }
            set
            {
                if (value == this._FloatProfitByDate) return;
                this._FloatProfitByDate = value;
                this.Notify("FloatProfitByDateString");
                this.Notify("FloatProfitByDate");
            }
        }

        /// <summary>
        /// FloatProfitByTradeString and FloatProfitByDateString are listed in NotifyAll and show
        /// "-" until a value arrives.
        /// </summary>
        public string FloatProfitByTradeString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._FloatProfitByTrade);
            }
        }

        public string FloatProfitByDateString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._FloatProfitByDate);
            }
        }


        /// <summary>
        /// 期权版-账户浮动盈亏
        /// </summary>
        public decimal FloatProfitForOptionTrader
        {
            get
            {
                return this._FloatProfitForOptionTrader;
            }
            set
            {
                // Stores the value but raises no PropertyChanged; a changed value is pushed as a
                // message instead, and an unchanged value sends nothing.
                if (value == this._FloatProfitForOptionTrader) return;
                this._FloatProfitForOptionTrader = value;

                //计算账户的浮动盈亏，如果修改，则通过PUSH来
               
                if (this.Account == "" || this.BrokerID == "")
                {
                    // An Account or BrokerID equal to "" stops the push after the value is stored.
                    // A null value does not stop it, since null is not equal to "".
                    return;
                }
                var list = new List<string>();
                // CurrencyToSystem is used unless it is exactly "", in which case CurrencyToClient
                // is used. A null CurrencyToSystem, its state after construction, leaves the
                // currency part of the key empty, for example "B1-A9-".
                string currencyKey = this.CurrencyToSystem;
                if (currencyKey == "")
                { 
                    currencyKey = this.CurrencyToClient;
                }
                // The list holds three items in this order: "BrokerID-Account-Currency", the new
                // value as text, and "BrokerID-Account". Example: BrokerID "B1", Account "A9",
                // CurrencyToSystem "", CurrencyToClient "USD" and value 123.45 give "B1-A9-USD",
                // "123.45", "B1-A9".
                list.Add(this.BrokerID + "-" + this.Account + "-" + currencyKey);
                // decimal.ToString() follows the current culture, so the decimal separator in this
                // item depends on it.
                list.Add(this._FloatProfitForOptionTrader.ToString());
                list.Add(this.BrokerID + "-" + this.Account);
                // Sent through Func.SendMessage with Define.MessageType.PushListView and the
                // target name "OrderManager_ChangeAccountPositionPL".
                Func.SendMessage(this, Define.MessageType.PushListView, list, "OrderManager_ChangeAccountPositionPL");
            }
        }

        /// <summary>
        /// The text properties for the figures declared above follow; each formats its field on
        /// read through DecimalConverttoString.
        /// </summary>
        public string ConvertedAccountValueAtMktString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._ConvertedAccountValueAtMkt);
            }
        }
        public string NetPLString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._NetPL);
            }
        }
        public string ExchangeClearinigFeeString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._ExchangeClearinigFee);
            }
        }
        public string UPLForOptionsString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._UPLForOptions);
            }
        }
        public string ExerciseIncomeString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._ExerciseIncome);
            }
        }
        public string EquityString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._Equity);
            }
        }
        public string LongOptionNetMarketValueString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._LongOptionNetMarketValue);
            }
        }
        public string ShortOptionNetMarketValueString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._ShortOptionNetMarketValue);
            }
        }
        public string SumEquityString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._SumEquity);
            }
        }
        public string MarginExcessString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._MarginExcess);
            }
        }
        public string AdjustedEquityString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._AdjustedEquity);
            }
        }
        public string MarginDeficitString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._MarginDeficit);
            }
        }
        public string BrokerageFeeString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._BrokerageFee);
            }
        }
        public string CashActivityString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._CashActivity);
            }
        }
        public string OptionNetMarketValueString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._OptionNetMarketValue);
            }
        }
        public string AccountValueAtMarketString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._AccountValueAtMarket);
            }
        }
        /// <summary>
        /// Formats InitialMarginRequirement on every read; NotifyAll lists this name, so a bulk
        /// refresh covers it.
        /// </summary>
        public string InitialMarginRequirementString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._InitialMarginRequirement);

            }
        }
        public string PreDepositString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._PreDeposit);
            }
        }
        public string ExchangeMarginString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._ExchangeMargin);
            }
        }
        public string ExchangeDeliveryMarginString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._ExchangeDeliveryMargin);
            }
        }
        public string IncomeBalanceString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._IncomeBalance);
            }
        }
        public string InterestBaseString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._InterestBase);
            }
        }
        public string InterestString
        {

            set
            {
            }
            get
            {
                return DecimalConverttoString(this._Interest);
            }
        }
        public string DayTradeMarginString
        {

            set
            {
            }
            get
            {
                return DecimalConverttoString(this._DayTradeMargin);
            }
        }
        public string EFTXMarginString
        {

            set
            {
            }
            get
            {
                return DecimalConverttoString(this._EFTXMargin);
            }
        }
        public string WithholdPremiunString
        {

            set
            {
            }
            get
            {
                return DecimalConverttoString(this._WithholdPremiun);
            }
        }
        public string PreTotalEquityString
        {

            set
            {
            }
            get
            {
                return DecimalConverttoString(this._PreTotalEquity);
            }
        }
        public string ToatlRiskInterests_NightString
        {

            set
            {
            }
            get
            {
                return DecimalConverttoString(this._ToatlRiskInterests_Night);
            }
        }
        public string OpenFutureEquity_NightString
        {

            set
            {
            }
            get
            {
                return DecimalConverttoString(this._OpenFutureEquity_Night);
            }
        }

        /// <summary>
        /// Last of the night-session texts; like the others it shows "-" for Define.INT_UNDEFINED.
        /// </summary>
        public string RiskInterests_NightString
        {
            set
            {
            }
            get
            {
                return DecimalConverttoString(this._RiskInterests_Night);
            }
        }
        /// <summary>
        /// 空單市值比率%==空售部位淨市值/帳戶動態權益
        /// </summary>
        public string ShortLongRatioString
        {
            set
            {
            }
            get
            {
                // Formats with "N" whatever Common.isDecimal says, so a ratio of 0.15 keeps its
                // decimals even when other figures are shown as whole numbers.
                return _ShortLongRatio != Define.INT_UNDEFINED ? _ShortLongRatio.ToString("N") : "-";
            }
        }
        /// <summary>
        /// 帳戶共計市值大/動用資金=帳戶共計市值(sumMarketValue)/ 靜態權益(sumDynamic)
        /// </summary>
        public string MarginLeverageRatioString
        {
            set
            {
            }
            get
            {
                // Same rule as ShortLongRatioString: the sentinel shows as "-", and anything else
                // uses "N" with the culture's default number of decimals, so 2.5 shows as "2.50"
                // under a two-decimal culture.
                return _MarginLeverageRatio != Define.INT_UNDEFINED ? _MarginLeverageRatio.ToString("N") : "-";
            }
        }
        public string SumMarketValueString
        {
            // Raised by the SumMarketValue setter and by NotifyAll.
            set { }
            get
            {
                return DecimalConverttoString(this._SumMarketValue);
            }
        }
        /// <summary>
        /// 空單總市值
        /// </summary>
        public string SumNetMarketValueString
        {
            // Raised by the SumNetMarketValue setter and by NotifyAll.
            set { }
            get
            {
                return DecimalConverttoString(this._SumNetMarketValue);
            }
        }

        /// <summary>
        /// Raised by the AvailableAmount setter only, since NotifyAll does not list it.
        /// </summary>
        public string AvailableAmountString
        {  set{}
            get{
                return DecimalConverttoString(this._AvailableAmount);    
            }
        
        }
       
public string RiskRateString
        {  set{}
            get{
                // Appends "%" to the formatted RiskRate. An undefined RiskRate formats as "-" and
                // therefore shows "-%". With Common.isDecimal "1", a RiskRate of 12.6 shows "13%".
                return DecimalConverttoString(this._RiskRate)  +"%";    
            }
        
        }


        /// <summary>
        /// for decimal change
        /// </summary>
        public string DecimalConverttoString(decimal deci)
        {
            // Define.INT_UNDEFINED becomes "-". Otherwise Common.isDecimal, read on every call,
            // chooses the format: "1" gives "N0", a group-separated whole number, and any other
            // value gives "N" with the culture's default decimals. Under an en-US culture,
            // 1234.567 becomes "1,235" with "N0" and "1,234.57" with "N", and a negative keeps its
            // sign, as in "-1,235".
            if (deci != Define.INT_UNDEFINED)
            {
                if (Common.isDecimal == "1")  //小數點後幾位處裡
                {
                    return deci.ToString("N0");
                }
                else
                {
                    return deci.ToString("N");
                }
            }
            else
            {
                return "-";
            }
        }

        /// <summary>
        /// Sets Equity to EndingBalance plus OpenTradeEquity, counting an undefined input as zero.
        /// Equity becomes the sentinel only when both inputs are undefined, so one known input is
        /// enough for a number. The EndingBalance and OpenTradeEquity setters call this method.
        /// </summary>
        private void CalculateEquity()
        {
            // The local beginningBalance is read from _EndingBalance, and the two check flags
            // record which inputs were defined.
            decimal beginningBalance = _EndingBalance == Define.INT_UNDEFINED ? 0 : _EndingBalance;
            decimal openTradeEquity = _OpenTradeEquity == Define.INT_UNDEFINED ? 0 : _OpenTradeEquity;
            bool beginningBalanceCheck = _EndingBalance == Define.INT_UNDEFINED ? false : true;
            bool openTradeEquityCheck = _OpenTradeEquity == Define.INT_UNDEFINED ? false : true;
            // Example: EndingBalance 100000 and OpenTradeEquity -5000 give 95000. EndingBalance
            // 100000 with OpenTradeEquity undefined gives 100000. Both undefined gives
            // Define.INT_UNDEFINED, which EquityString shows as "-".
            if (beginningBalanceCheck == false && openTradeEquityCheck == false)
            {
                this.Equity = Define.INT_UNDEFINED;
            }
            else
            {
                // The assignment goes through the Equity setter, so EquityString refreshes only
                // when the sum actually changed.
                this.Equity = openTradeEquity + beginningBalance;
            }


        }

        /// <summary>
        /// Sets SumEquity to EndingBalance plus OpenTradeEquity plus the long and short option net
        /// market values, counting each undefined input as zero. It runs from the setters of all
        /// four inputs.
        /// </summary>
        private void CalculateSumEquity()
        {
            decimal beginningBalance = _EndingBalance == Define.INT_UNDEFINED ? 0 : _EndingBalance;
            decimal openTradeEquity = _OpenTradeEquity == Define.INT_UNDEFINED ? 0 : _OpenTradeEquity;
            bool beginningBalanceCheck = _EndingBalance == Define.INT_UNDEFINED ? false : true;
            bool openTradeEquityCheck = _OpenTradeEquity == Define.INT_UNDEFINED ? false : true;

            decimal longNetMarketValue = _LongOptionNetMarketValue == Define.INT_UNDEFINED ? 0 : _LongOptionNetMarketValue;
            bool longNetMarketValueCheck = _LongOptionNetMarketValue == Define.INT_UNDEFINED ? false : true;

            decimal shortNetMarketValue = _ShortOptionNetMarketValue == Define.INT_UNDEFINED ? 0 : _ShortOptionNetMarketValue;
            bool shortNetMarketValueCheck = _ShortOptionNetMarketValue == Define.INT_UNDEFINED ? false : true;

            // SumEquity becomes the sentinel only when all four inputs are undefined. Example:
            // 100000 + (-5000) + 3000 + (-2000) = 96000; with only LongOptionNetMarketValue 3000
            // defined the result is 3000.
            if (beginningBalanceCheck == false && openTradeEquityCheck == false && longNetMarketValueCheck == false && shortNetMarketValueCheck == false)
            {
                this.SumEquity = Define.INT_UNDEFINED;
            }
            else
            {
                this.SumEquity = openTradeEquity + beginningBalance + longNetMarketValue + shortNetMarketValue;
            }
        }

        #endregion

        /// <summary>
        /// Child rows of the same type held by this row. Replacing the collection raises
        /// DetailData, while adding or removing rows is reported through the collection's own
        /// CollectionChanged event.
        /// </summary>
        public ObservableCollection<MarginData> DetailData
        {
            get
            {
                return this._DetailData;
            }
            set
            {
                if (value == this._DetailData) return;
                this._DetailData = value;
                this.Notify("DetailData");
            }
        }

        /// <summary>
        /// Boolean flag exposed for binding; its setter raises ChkStatus only when the value flips.
        /// </summary>
        public bool ChkStatus
        {
            get { return _ChkStatus; }
            set
            {
                if (value == this._ChkStatus) return;
                this._ChkStatus = value;
                this.Notify("ChkStatus");
            }
        }
    }
}
