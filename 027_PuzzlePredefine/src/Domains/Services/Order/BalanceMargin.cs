/*
 * Holds one account's balance and margin figures as a bindable object for a Prism MVVM view. Every
 * money figure is kept as a string, and each setter goes through SetProperty so bound views are
 * told of changes. Risk is the only computed figure: it is rebuilt on each read from CurrMargin
 * and TotalEquity. The setters of TotalEquity, CurrMargin and DynamicEquity also raise a Risk
 * change, so views re-read it. clone builds a separate copy of the stored values, while update
 * overwrites this instance from another BalanceMargin so views bound to it see the new values.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// Implements IMarginTemplate, so the rest of the program can clone, update and key it through
    /// that interface without knowing the concrete type.
    /// </summary>
    public class BalanceMargin : BindableBase, IMarginTemplate
    {
        /// <summary>
        /// Format string with three placeholders, exposed statically for building Key values. No
        /// method shown here uses it, and Key is returned as stored, not rebuilt from it.
        /// </summary>
        public static string KeyFormat { get { return "{0}-{1}-{2}"; } }
        /// <summary>
        /// Plain auto-property with no change notification, unlike the other fields. Views are not
        /// told when it changes, and ToMarginKey returns it as is.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Filled lazily on the first Risk read and cached for later reads. Neither clone nor
        /// update copies it, so each instance resolves its own.
        /// </summary>
        private IGobalSetting _gobalSetting;

        private string _loginID;
        public string LoginID
        {
            get { return _loginID; }
            set { SetProperty(ref _loginID, value);}
        }
        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }
        private string _brokerID;
        public string BrokerID
        {
            get { return _brokerID; }
            set { SetProperty(ref _brokerID, value); }
        }
        private string _brokerName;
        public string BrokerName
        {
            get { return _brokerName; }
            set { SetProperty(ref _brokerName, value); }
        }
        private string _accountID;
        public string AccountID
        {
            get { return _accountID; }
            set { SetProperty(ref _accountID, value); }
        }
        private string _accountName;
        public string AccountName
        {
            get { return _accountName; }
            set { SetProperty(ref _accountName, value); }
        }
        private DateTime _transactionTimeUTC;
        /// <summary>
        /// The only figure held as a DateTime rather than a string. SetProperty compares by value,
        /// so re-assigning the same instant raises no notification.
        /// </summary>
        public DateTime TransactionTimeUTC
        {
            get { return _transactionTimeUTC; }
            set { SetProperty(ref _transactionTimeUTC, value); }
        }
        private string _beginningBalance;
        public string BeginningBalance
        {
            get { return _beginningBalance; }
            set { SetProperty(ref _beginningBalance, value); }
        }
        private string _commissions;
        public string Commissions
        {
            get { return _commissions; }
            set { SetProperty(ref _commissions, value); }
        }
        private string _frozenCommission;
        public string FrozenCommission
        {
            get { return _frozenCommission; }
            set { SetProperty(ref _frozenCommission, value); }
        }
        private string _exchangeClearinigFee;
        public string ExchangeClearinigFee
        {
            get { return _exchangeClearinigFee; }
            set { SetProperty(ref _exchangeClearinigFee, value); }
        }
        private string _brokerageFee;
        public string BrokerageFee
        {
            get { return _brokerageFee; }
            set { SetProperty(ref _brokerageFee, value); }
        }
        private string _grossPL;
        public string GrossPL
        {
            get { return _grossPL; }
            set { SetProperty(ref _grossPL, value); }
        }
        private string _grossOptionPL;
        public string GrossOptionPL
        {
            get { return _grossOptionPL; }
            set { SetProperty(ref _grossOptionPL, value); }
        }
        private string _optionPremium;
        public string OptionPremium
        {
            get { return _optionPremium; }
            set { SetProperty(ref _optionPremium, value); }
        }
        private string _cashIn;
        public string CashIn
        {
            get { return _cashIn; }
            set { SetProperty(ref _cashIn, value); }
        }
        private string _netPL;
        public string NetPL
        {
            get { return _netPL; }
            set { SetProperty(ref _netPL, value); }
        }
        private string _deposit;
        public string Deposit
        {
            get { return _deposit; }
            set { SetProperty(ref _deposit, value); }
        }
        private string _withdraw;
        public string Withdraw
        {
            get { return _withdraw; }
            set { SetProperty(ref _withdraw, value); }
        }
        private string _cashActivity;
        public string CashActivity
        {
            get { return _cashActivity; }
            set { SetProperty(ref _cashActivity, value); }
        }
        private string _excessEquity;
        public string ExcessEquity
        {
            get { return _excessEquity; }
            set { SetProperty(ref _excessEquity, value); }
        }
        private string _withdrawQuota;
        public string WithdrawQuota
        {
            get { return _withdrawQuota; }
            set { SetProperty(ref _withdrawQuota, value); }
        }
        private string _endingBalance;
        public string EndingBalance
        {
            get { return _endingBalance; }
            set { SetProperty(ref _endingBalance, value); }
        }
        private string _openTradeEquity;
        public string OpenTradeEquity
        {
            get { return _openTradeEquity; }
            set { SetProperty(ref _openTradeEquity, value); }
        }
        private string _totalEquity;
        /// <summary>
        /// Besides its own notification, this setter raises "Risk" on every assignment, even when
        /// SetProperty found the value unchanged. Risk reads TotalEquity, so views re-query it.
        /// </summary>
        public string TotalEquity
        {
            get { return _totalEquity; }
            set
            {
                SetProperty(ref _totalEquity, value);
                RaisePropertyChanged("Risk");
            }
        }
        private string _optionNetMarketValue;
        public string OptionNetMarketValue
        {
            get { return _optionNetMarketValue; }
            set { SetProperty(ref _optionNetMarketValue, value); }
        }
        private string _acccountValueAtMarket;
        public string AccountValueAtMarket
        {
            get { return _acccountValueAtMarket; }
            set { SetProperty(ref _acccountValueAtMarket, value); }
        }
        private string _initialMarginRequirement;
        public string InitialMarginRequirement
        {
            get { return _initialMarginRequirement; }
            set { SetProperty(ref _initialMarginRequirement, value); }
        }
        private string _maintenanceMarginRequirement;
        public string MaintenanceMarginRequirement
        {
            get { return _maintenanceMarginRequirement; }
            set { SetProperty(ref _maintenanceMarginRequirement, value); }
        }

        private string _currMargin;
        /// <summary>
        /// Raises "Risk" unconditionally after storing the value, because Risk divides by or into
        /// this figure. Bound views would otherwise show a stale percentage.
        /// </summary>
        public string CurrMargin
        {
            get { return _currMargin; }
            set
            {
                SetProperty(ref _currMargin, value);
                RaisePropertyChanged("Risk");
            }
        }
        private string _marginDeficit;
        public string MarginDeficit
        {
            get { return _marginDeficit; }
            set { SetProperty(ref _marginDeficit, value); }
        }
        private string _frozenMargin;
        public string FrozenMargin
        {
            get { return _frozenMargin; }
            set { SetProperty(ref _frozenMargin, value); }
        }
        private string _frozenCash;
        public string FrozenCash
        {
            get { return _frozenCash; }
            set { SetProperty(ref _frozenCash, value); }
        }
        private string _reserveBalance;
        public string ReserveBalance
        {
            get { return _reserveBalance; }
            set { SetProperty(ref _reserveBalance, value); }
        }
        private string _credit;
        public string Credit
        {
            get { return _credit; }
            set { SetProperty(ref _credit, value); }
        }
        private string _mortgage;
        public string Mortgage
        {
            get { return _mortgage; }
            set { SetProperty(ref _mortgage, value); }
        }
        private string _preMortgage;
        public string PreMortgage
        {
            get { return _preMortgage; }
            set { SetProperty(ref _preMortgage, value); }
        }
        private string _preCredit;
        public string PreCredit
        {
            get { return _preCredit; }
            set { SetProperty(ref _preCredit, value); }
        }
        private string _preDeposit;
        public string PreDeposit
        {
            get { return _preDeposit; }
            set { SetProperty(ref _preDeposit, value); }
        }
        private string _preMargin;
        public string PreMargin
        {
            get { return _preMargin; }
            set { SetProperty(ref _preMargin, value); }
        }
        private string _exchangeMargin;
        public string ExchangeMargin
        {
            get { return _exchangeMargin; }
            set { SetProperty(ref _exchangeMargin, value); }
        }
        private string _deliveryMargin;
        public string DeliveryMargin
        {
            get { return _deliveryMargin; }
            set { SetProperty(ref _deliveryMargin, value); }
        }
        private string _exchangeDeliveryMargin;
        public string ExchangeDeliveryMargin
        {
            get { return _exchangeDeliveryMargin; }
            set { SetProperty(ref _exchangeDeliveryMargin, value); }
        }
        private string _exerciseIncome;
        public string ExerciseIncome
        {
            get { return _exerciseIncome; }
            set { SetProperty(ref _exerciseIncome, value); }
        }
        private string _incomeBalance;
        public string IncomeBalance
        {
            get { return _incomeBalance; }
            set { SetProperty(ref _incomeBalance, value); }
        }
        private string _interestBase;
        public string InterestBase
        {
            get { return _interestBase; }
            set { SetProperty(ref _interestBase, value); }
        }
        private string _interest;
        public string Interest
        {
            get { return _interest; }
            set { SetProperty(ref _interest, value); }
        }
        private string _currencyToSystem;
        public string CurrencyToSystem
        {
            get { return _currencyToSystem; }
            set { SetProperty(ref _currencyToSystem, value); }
        }
        private string _currencyToClient;
        public string CurrencyToClient
        {
            get { return _currencyToClient; }
            set { SetProperty(ref _currencyToClient, value); }
        }
        private string _currencyConversionRate;
        public string CurrencyConversionRate
        {
            get { return _currencyConversionRate; }
            set { SetProperty(ref _currencyConversionRate, value); }
        }
        private string _convertedAccountValueAtMkt;
        public string ConvertedAccountValueAtMkt
        {
            get { return _convertedAccountValueAtMkt; }
            set { SetProperty(ref _convertedAccountValueAtMkt, value); }
        }
        private string tryExcessEquity;
        public string TryExcessEquity
        {
            get { return tryExcessEquity; }
            set { SetProperty(ref tryExcessEquity, value); }
        }
        private string _marketPremium;
        public string MarketPremium
        {
            get { return _marketPremium; }
            set { SetProperty(ref _marketPremium, value); }
        }
        private string _dynamicEquity;
        /// <summary>
        /// Raises "Risk" on each assignment, the same as TotalEquity and CurrMargin.
        /// </summary>
        public string DynamicEquity
        {
            get { return _dynamicEquity; }
            set
            {
                SetProperty(ref _dynamicEquity, value);
                RaisePropertyChanged("Risk");
            }
        }
        /// <summary>
        /// Computed on every read and never stored, so it has no setter and clone and update do not
        /// copy it. Any parse or lookup failure is swallowed and shown as an empty string, so a
        /// view never receives an exception from this getter.
        /// </summary>
        public string Risk
        {
            get
            {
                try
                {
                    // A single "-" is treated as zero rather than parsed. A null string makes
                    // decimal.Parse throw, and so does a number written for a different culture
                    // than the current one; the catch below then yields "". Locals here shadow the
                    // backing fields by name but are separate values.
                    decimal _currMargin = this.CurrMargin == "-" ? 0 : decimal.Parse(this.CurrMargin);
                    decimal _totalEquity = this.TotalEquity == "-" ? 0 : decimal.Parse(this.TotalEquity);
                    decimal _risk = 0;
                    // The setting is looked up once per instance through the global service
                    // locator. If no locator is configured, the call throws and the getter returns
                    // "". The cache stays null in that case, so the next read tries again.
                    if (_gobalSetting == null)
                    {
                        _gobalSetting = (IGobalSetting)CommonServiceLocator.ServiceLocator.Current.GetInstance(typeof(IGobalSetting));
                    }
                    // With the setting equal to "1", Risk is margin over equity. Any other value
                    // gives equity over margin. For example, CurrMargin "2500" and TotalEquity
                    // "10000" give 25.00% here and 400.00% in the other branch.
                    if (_gobalSetting.MarginLevelCal == "1")
                    {
                        // A zero denominator is skipped rather than divided, leaving _risk at 0,
                        // so the result is "0.00%". This also covers an input of "-".
                        if (_totalEquity != 0)
                        {
                            // Rounding the ratio to four places before multiplying by 100 fixes
                            // the percentage at two decimals. For example, 1/3 gives 0.3333, then
                            // 33.33, which prints as "33.33%".
                            _risk = Math.Round(_currMargin / _totalEquity, 4) * 100;
                        }
                    }
                    else
                    {
                        if (_currMargin != 0)
                        {
                            // Mirror of the branch above with the ratio inverted, guarded by
                            // CurrMargin being non-zero. For example, 10000 / 3000 rounds to
                            // 3.3333 and prints as "333.33%".
                            _risk = Math.Round(_totalEquity / _currMargin, 4) * 100;
                        }
                    }
                    // F2 formats with the current culture's decimal separator, and the percent
                    // sign is appended as a literal.
                    return _risk.ToString("F2") + "%";
                }
                catch (Exception)
                {
                    // Parse errors, a missing setting or a failed locator call all end here, and
                    // the view shows a blank cell rather than a stale figure.
                    return string.Empty;
                }
            }
        }

        private string _riskRate;
        /// <summary>
        /// Stored as given and unrelated to the computed Risk property. Nothing in this class
        /// derives one from the other.
        /// </summary>
        public string RiskRate
        {
            get { return _riskRate; }
            set { SetProperty(ref _riskRate, value); }
        }

        private MarginDataType _marginDataType;
        public MarginDataType MarginDataType
        {
            get { return _marginDataType; }
            set { SetProperty(ref _marginDataType, value); }
        }

        /// <summary>
        /// Builds a new instance through the public setters, so the copy shares no backing fields
        /// with this one. Its own Risk is computed afresh on read, and its setting cache starts
        /// empty.
        /// </summary>
        public IMarginTemplate clone()
        {
            return new BalanceMargin()
            {
                Key = this.Key,
                LoginID = this.LoginID,
                UserName = this.UserName,
                BrokerID = this.BrokerID,
                BrokerName = this.BrokerName,
                AccountID = this.AccountID,
                AccountName = this.AccountName,
                TransactionTimeUTC = this.TransactionTimeUTC,
                BeginningBalance = this.BeginningBalance,
                Commissions = this.Commissions,
                FrozenCommission = this.FrozenCommission,
                ExchangeClearinigFee = this.ExchangeClearinigFee,
                BrokerageFee = this.BrokerageFee,
                GrossPL = this.GrossPL,
                GrossOptionPL = this.GrossOptionPL,
                OptionPremium = this.OptionPremium,
                CashIn = this.CashIn,
                NetPL = this.NetPL,
                Deposit = this.Deposit,
                Withdraw = this.Withdraw,
                CashActivity = this.CashActivity,
                ExcessEquity = this.ExcessEquity,
                WithdrawQuota = this.WithdrawQuota,
                EndingBalance = this.EndingBalance,
                OpenTradeEquity = this.OpenTradeEquity,
                TotalEquity = this.TotalEquity,
                OptionNetMarketValue = this.OptionNetMarketValue,
                AccountValueAtMarket = this.AccountValueAtMarket,
                InitialMarginRequirement = this.InitialMarginRequirement,
                MaintenanceMarginRequirement = this.MaintenanceMarginRequirement,
                CurrMargin = this.CurrMargin,
                MarginDeficit = this.MarginDeficit,
                FrozenMargin = this.FrozenMargin,
                FrozenCash = this.FrozenCash,
                ReserveBalance = this.ReserveBalance,
                Credit = this.Credit,
                Mortgage = this.Mortgage,
                PreMortgage = this.PreMortgage,
                PreCredit = this.PreCredit,
                PreDeposit = this.PreDeposit,
                PreMargin = this.PreMargin,
                ExchangeMargin = this.ExchangeMargin,
                DeliveryMargin = this.DeliveryMargin,
                ExchangeDeliveryMargin = this.ExchangeDeliveryMargin,
                ExerciseIncome = this.ExerciseIncome,
                IncomeBalance = this.IncomeBalance,
                InterestBase = this.InterestBase,
                Interest = this.Interest,
                CurrencyToSystem = this.CurrencyToSystem,
                CurrencyToClient = this.CurrencyToClient,
                CurrencyConversionRate = this.CurrencyConversionRate,
                ConvertedAccountValueAtMkt = this.ConvertedAccountValueAtMkt,
                TryExcessEquity = this.TryExcessEquity,
                MarketPremium = this.MarketPremium,
                DynamicEquity = this.DynamicEquity,

                MarginDataType = this.MarginDataType,
                RiskRate = this.RiskRate
            };
        }

        /// <summary>
        /// Joins broker and account with a hyphen, so BrokerID "B1" and AccountID "A9" give
        /// "B1-A9". A null part formats as empty, giving for example "B1-".
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format("{0}-{1}", BrokerID, AccountID);
        }
        /// <summary>
        /// Produces the same string as ToAccountKey, so account and channel lookups key on the same
        /// broker and account pair.
        /// </summary>
        public string ToChannelKey()
        {
            return string.Format("{0}-{1}", BrokerID, AccountID);
        }

        /// <summary>
        /// Returns the stored Key without building it from KeyFormat, so a record whose Key was
        /// never set gives null.
        /// </summary>
        public string ToMarginKey()
        {
            return this.Key;
        }


        /// <summary>
        /// Copies every stored figure from another record into this one, so objects already bound
        /// to a view keep their bindings and only raise change notifications. Input that is null or
        /// of another IMarginTemplate type is ignored without error.
        /// </summary>
        public void update(IMarginTemplate mar)
        {
            BalanceMargin _margin = mar as BalanceMargin;
            if (_margin != null)
            {
                // Key is overwritten too, so after update this record answers ToMarginKey with the
                // source's key.
                this.Key = _margin.Key;
                this.LoginID = _margin.LoginID;
                this.UserName = _margin.UserName;
                this.BrokerID = _margin.BrokerID;
                this.BrokerName = _margin.BrokerName;
                this.AccountID = _margin.AccountID;
                this.AccountName = _margin.AccountName;
                this.TransactionTimeUTC = _margin.TransactionTimeUTC;
                this.BeginningBalance = _margin.BeginningBalance;
                this.Commissions = _margin.Commissions;
                this.FrozenCommission = _margin.FrozenCommission;
                this.ExchangeClearinigFee = _margin.ExchangeClearinigFee;
                this.BrokerageFee = _margin.BrokerageFee;
                this.GrossPL = _margin.GrossPL;
                this.GrossOptionPL = _margin.GrossOptionPL;
                this.OptionPremium = _margin.OptionPremium;
                this.CashIn = _margin.CashIn;
                this.NetPL = _margin.NetPL;
                this.Deposit = _margin.Deposit;
                this.Withdraw = _margin.Withdraw;
                this.CashActivity = _margin.CashActivity;
                this.ExcessEquity = _margin.ExcessEquity;
                this.WithdrawQuota = _margin.WithdrawQuota;
                this.EndingBalance = _margin.EndingBalance;
                this.OpenTradeEquity = _margin.OpenTradeEquity;
                // Because this setter and the CurrMargin and DynamicEquity setters below each
                // raise "Risk", one update call sends that notification three times.
                this.TotalEquity = _margin.TotalEquity;
                this.OptionNetMarketValue = _margin.OptionNetMarketValue;
                this.AccountValueAtMarket = _margin.AccountValueAtMarket;
                this.InitialMarginRequirement = _margin.InitialMarginRequirement;
                this.MaintenanceMarginRequirement = _margin.MaintenanceMarginRequirement;
                this.CurrMargin = _margin.CurrMargin;
                this.MarginDeficit = _margin.MarginDeficit;
                this.FrozenMargin = _margin.FrozenMargin;
                this.FrozenCash = _margin.FrozenCash;
                this.ReserveBalance = _margin.ReserveBalance;
                this.Credit = _margin.Credit;
                this.Mortgage = _margin.Mortgage;
                this.PreMortgage = _margin.PreMortgage;
                this.PreCredit = _margin.PreCredit;
                this.PreDeposit = _margin.PreDeposit;
                this.PreMargin = _margin.PreMargin;
                this.ExchangeMargin = _margin.ExchangeMargin;
                this.DeliveryMargin = _margin.DeliveryMargin;
                this.ExchangeDeliveryMargin = _margin.ExchangeDeliveryMargin;
                this.ExerciseIncome = _margin.ExerciseIncome;
                this.IncomeBalance = _margin.IncomeBalance;
                this.InterestBase = _margin.InterestBase;
                this.Interest = _margin.Interest;
                this.CurrencyToSystem = _margin.CurrencyToSystem;
                this.CurrencyToClient = _margin.CurrencyToClient;
                this.CurrencyConversionRate = _margin.CurrencyConversionRate;
                this.ConvertedAccountValueAtMkt = _margin.ConvertedAccountValueAtMkt;
                this.TryExcessEquity = _margin.TryExcessEquity;
                this.MarketPremium = _margin.MarketPremium;
                this.DynamicEquity = _margin.DynamicEquity;
                // RiskRate is assigned here as well, so it takes the value of the newer record.
                this.RiskRate = _margin.RiskRate;
                // MarginDataType is copied last. As with every setter here, listeners are only
                // told if the value actually differs.
                this.MarginDataType = _margin.MarginDataType;
            }
        }
    }
}
