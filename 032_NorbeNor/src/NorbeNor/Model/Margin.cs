/*
 * Carries one account's funds and margin snapshot as flat public string properties with no logic,
 * so every amount, rate, date and time stays text and any arithmetic needs parsing by the caller.
 */
using NLog;
using Newtonsoft.Json;

namespace NorbeNor.Model
{
    /// <summary>
    /// No constructor is declared, so every property starts null until assigned; a partly filled
    /// snapshot holds nulls rather than empty strings or zeros.
    /// </summary>
    public class Margin
    {
        /// <summary>
        /// BrokerID, LoginID, UserName, BrokerName and Account identify the snapshot; AccountName
        /// sits apart near the end, and declaration order has no effect on lookup by name.
        /// </summary>
        public string BrokerID { get; set; }
        public string LoginID { get; set; }
        public string UserName { get; set; }
        public string BrokerName { get; set; }
        public string Account { get; set; }
        /// <summary>
        /// Date and time are separate strings with no format checked here.
        /// </summary>
        public string TransactDate { get; set; }
        public string TransactTime { get; set; }
        /// <summary>
        /// Balance, fee and profit figures are independent strings; nothing here checks that
        /// beginning balance, cash movements and ending balance agree.
        /// </summary>
        public string BeginningBalance { get; set; }
        public string Commissions { get; set; }
        public string FrozenCommission { get; set; }
        /// <summary>
        /// Property names keep their exact spelling; if instances go through Newtonsoft.Json, which
        /// this file imports, default mapping matches JSON keys to these names, so renaming a
        /// property changes its key.
        /// </summary>
        public string ExchangeClearinigFee { get; set; }
        public string BrokerageFee { get; set; }
        public string GrossPL { get; set; }
        public string OptionPremium { get; set; }
        public string CashIn { get; set; }
        public string NetPL { get; set; }
        public string Deposit { get; set; }
        public string Withdraw { get; set; }
        public string CashActivity { get; set; }
        public string ExcessEquity { get; set; }
        public string WithdrawQuota { get; set; }
        public string EndingBalance { get; set; }
        public string OpenTradeEquity { get; set; }
        public string TotalEquity { get; set; }
        public string OptionNetMarketValue { get; set; }
        public string AccountValueAtMarket { get; set; }
        /// <summary>
        /// Requirement, current, deficit and frozen margin figures are stored side by side with no
        /// relation computed between them.
        /// </summary>
        public string InitialMarginRequirement { get; set; }
        public string MaintenanceMarginRequirement { get; set; }
        public string CurrMargin { get; set; }
        public string MarginDeficit { get; set; }
        public string FrozenMargin { get; set; }
        public string FrozenCash { get; set; }
        public string ReserveBalance { get; set; }
        public string Credit { get; set; }
        public string Mortgage { get; set; }
        /// <summary>
        /// Each Pre-prefixed field pairs with an unprefixed one, such as Mortgage with PreMortgage
        /// and Credit with PreCredit, but nothing links their values.
        /// </summary>
        public string PreMortgage { get; set; }
        public string PreCredit { get; set; }
        public string PreDeposit { get; set; }
        public string PreMargin { get; set; }
        public string DeliveryMargin { get; set; }
        public string ExchangeDeliveryMargin { get; set; }
        /// <summary>
        /// The three currency fields and the converted account value are plain text; no conversion
        /// is applied in this class.
        /// </summary>
        public string CurrencyToSystem { get; set; }
        public string CurrencyConversionRate { get; set; }
        public string CurrencyToClient { get; set; }
        public string ConvertedAccountValueAtMkt { get; set; }
        public string ExerciseIncome { get; set; }
        public string IncomeBalance { get; set; }
        public string InterestBase { get; set; }
        public string Interest { get; set; }
        public string MarginLevel { get; set; }
        public string UPLForOptions { get; set; }
        public string LongOptionNetMarketValue { get; set; }
        public string ShortOptionNetMarketValue { get; set; }
        public string FrozenpPremium { get; set; }
        public string MarginExcess { get; set; }
        public string AdjustedEquity { get; set; }
        public string PreFundMortgageIn { get; set; }
        public string PreFundMortgageOut { get; set; }
        public string FundMortgageIn { get; set; }
        public string FundMortgageOut { get; set; }
        public string FundMortgageAvailable { get; set; }
        public string MortgageableFund { get; set; }
        /// <summary>
        /// The eight SpecProduct fields form their own group, separate from the general margin and
        /// commission fields above.
        /// </summary>
        public string SpecProductMargin { get; set; }
        public string SpecProductFrozenMargin { get; set; }
        public string SpecProductCommission { get; set; }
        public string SpecProductFrozenCommission { get; set; }
        public string SpecProductPositionProfit { get; set; }
        public string SpecProductCloseProfit { get; set; }
        public string SpecProductPositionProfitByAlg { get; set; }
        public string SpecProductExchangeMargin { get; set; }
        public string FloatProfitByDate { get; set; }
        public string FloatProfitByTrade { get; set; }
        public string FutureProfitByDay { get; set; }
        public string ReferenceRiskRate { get; set; }
        public string TryExcessEquity { get; set; }
        public string DynamicEquity { get; set; }
        public string MarketPremium { get; set; }
        public string OptionPremiumCoin { get; set; }
        public string StockReferenceMarket { get; set; }
        public string AccountName { get; set; }
        public string ExchangeMargin { get; set; }
    }
}
