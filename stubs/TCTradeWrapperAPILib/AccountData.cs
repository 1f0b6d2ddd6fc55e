// Stands in for the trading server's client library TCTradeWrapperAPILib (a COM library not served here):
// written from this program's callers. Prices and amounts are scaled integers as the server sends
// them; long.MinValue stands for "no value", which the callers test for.
using System.Collections.Generic;
using System.Linq;

namespace TCTradeWrapperAPILib
{
    /// <summary>An account (GetAccountData type 1) or account group (type 0x1f).</summary>
    public class ADIAccount
    {
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string AccountType { get; set; }
        public string LoginID { get; set; }
        public string OrderExchange { get; set; }
        public int Status { get; set; }
        public List<string> SubAccounts { get; } = new List<string>();
        public Dictionary<string, string> StringItems { get; } = new Dictionary<string, string>();

        public string GetStringItem(string name) => StringItems.TryGetValue(name, out var v) ? v : "";
        public int GetSubAccountCount() => SubAccounts.Count;
        public string GetSubAccountData(int index) => SubAccounts[index];
    }

    /// <summary>A position (GetAccountData type 6).</summary>
    public class ADIPosition
    {
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string LoginID { get; set; }
        public string UserName { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public string SecurityType { get; set; }
        public string Security { get; set; }
        public string Security2 { get; set; }
        public string Month { get; set; }
        public string Month2 { get; set; }
        public string CallPut { get; set; }
        public string CallPut2 { get; set; }
        public string CurrencyToSystem { get; set; }
        public string CombPosition { get; set; }
        public int Side { get; set; }
        public int Side1 { get; set; }
        public int Side2 { get; set; }
        public int OpenDate { get; set; }
        public int TransactDate { get; set; }
        public int TransactTime { get; set; }
        public int Quantity { get; set; }
        public int SumLongQty { get; set; }
        public int SumShortQty { get; set; }
        public int TodayLongQty { get; set; }
        public int TodayShortQty { get; set; }
        public int YdLongQty { get; set; }
        public int YdShortQty { get; set; }
        public int TdBuyQty { get; set; }
        public int TdSellQty { get; set; }
        public int TdTotalQty { get; set; }
        public int OpenVolume { get; set; }
        public int CloseVolume { get; set; }
        public int LongAvailable { get; set; }
        public int ShortAvailable { get; set; }
        public int LongFrozen { get; set; }
        public int ShortFrozen { get; set; }
        public int WorkingLong { get; set; }
        public int WorkingShort { get; set; }
        public int CombLongFrozen { get; set; }
        public int CombShortFrozen { get; set; }
        public int StrikeFrozen { get; set; }
        public int AbandonFrozen { get; set; }
        public int Lock_ExecFrozen { get; set; }
        public int Covered { get; set; }
        public long AvgPrice { get; set; }
        public long LongAvgPrice { get; set; }
        public long ShortAvgPrice { get; set; }
        public long OpenPrice { get; set; }
        public long StrikePrice { get; set; }
        public long StrikePrice2 { get; set; }
        public long SettlementPrice { get; set; }
        public long PrevSettlementPrice { get; set; }
        public long OpenAmount { get; set; }
        public long CloseAmount { get; set; }
        public long OpenCost { get; set; }
        public long PositionCost { get; set; }
        public long CloseProfitByDate { get; set; }
        public long CloseProfitByTrade { get; set; }
        public long Commission { get; set; }
        public long CashIn { get; set; }
        public long FrozenCash { get; set; }
        public long FrozenMargin { get; set; }
        public long UsedMargin { get; set; }
        public long PreMargin { get; set; }
        public long LongFrozenAmount { get; set; }
        public long ShortFrozenAmount { get; set; }
        public long StrikeFrozenAmount { get; set; }
        /// <summary>Fields that have no property, by name, as the server fills them.</summary>
        public Dictionary<string, string> Items { get; } = new Dictionary<string, string>();

        public string GetItemData(string name) => Items.TryGetValue(name, out var v) ? v : "";
    }

    /// <summary>Margin and funds of an account in one currency (GetAccountData types 5 and 9).</summary>
    public class ADIMargin
    {
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string LoginID { get; set; }
        public string UserName { get; set; }
        public string CurrencyToClient { get; set; }
        public string CurrencyToSystem { get; set; }
        public int TransactDate { get; set; }
        public int TransactTime { get; set; }
        public long BeginningBalance { get; set; }
        public long EndingBalance { get; set; }
        public long TotalEquity { get; set; }
        public long AccountValueAtMarket { get; set; }
        public long ConvertedAccountValueAtMkt { get; set; }
        public long ExcessEquity { get; set; }
        public long MarginDeficit { get; set; }
        public long OpenTradeEquity { get; set; }
        public long GrossPL { get; set; }
        public long NetPL { get; set; }
        public long CurrMargin { get; set; }
        public long PreMargin { get; set; }
        public long InitialMarginRequirement { get; set; }
        public long MaintenanceMarginRequirement { get; set; }
        public long ExchangeMargin { get; set; }
        public long DeliveryMargin { get; set; }
        public long ExchangeDeliveryMargin { get; set; }
        public long FrozenMargin { get; set; }
        public long FrozenCash { get; set; }
        public long FrozenCommission { get; set; }
        public long CashIn { get; set; }
        public long CashActivity { get; set; }
        public long Deposit { get; set; }
        public long PreDeposit { get; set; }
        public long Withdraw { get; set; }
        public long WithdrawQuota { get; set; }
        public long Credit { get; set; }
        public long PreCredit { get; set; }
        public long Mortgage { get; set; }
        public long PreMortgage { get; set; }
        public long Interest { get; set; }
        public long InterestBase { get; set; }
        public long IncomeBalance { get; set; }
        public long ReserveBalance { get; set; }
        public long Commissions { get; set; }
        public long BrokerageFee { get; set; }
        public long ExchangeClearinigFee { get; set; }
        public long ExerciseIncome { get; set; }
        public long OptionPremium { get; set; }
        public long OptionNetMarketValue { get; set; }
        public long CurrencyConversionRate { get; set; }
        /// <summary>Fields that have no property, by name, as the server fills them.</summary>
        public Dictionary<string, string> Items { get; } = new Dictionary<string, string>();

        public string GetItemData(string name) => Items.TryGetValue(name, out var v) ? v : "";
    }

    /// <summary>A closed futures position.</summary>
    public class ADIFutureClosedPosition
    {
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public string OrderID { get; set; }
        public string OrgOrderID { get; set; }
        public int Side { get; set; }
        public int CloseQuantity { get; set; }
        public int OpenDate { get; set; }
        public int TradingDay { get; set; }
        public int TransactDate { get; set; }
        public int TransactTime { get; set; }
        public long OpenPrice { get; set; }
        public long ClosePrice { get; set; }
        public long CloseProfitByDate { get; set; }
        public long CloseProfitByTrade { get; set; }
        public long Fee { get; set; }
        public long Tax { get; set; }
        /// <summary>Fields that have no property, by name, as the server fills them.</summary>
        public Dictionary<string, string> Items { get; } = new Dictionary<string, string>();

        public string GetItemData(string name) => Items.TryGetValue(name, out var v) ? v : "";
    }

    /// <summary>Exercise state of an option position; fields by name only.</summary>
    public class ADIExerciseStatus
    {
        /// <summary>Fields that have no property, by name, as the server fills them.</summary>
        public Dictionary<string, string> Items { get; } = new Dictionary<string, string>();

        public string GetItemData(string name) => Items.TryGetValue(name, out var v) ? v : "";
    }

    /// <summary>A combination order; fields by name only.</summary>
    public class adiCombinationOrderItem
    {
        /// <summary>Fields that have no property, by name, as the server fills them.</summary>
        public Dictionary<string, string> Items { get; } = new Dictionary<string, string>();

        public string GetItemData(string name) => Items.TryGetValue(name, out var v) ? v : "";
    }

    /// <summary>
    /// Position tracker: keys, sub-keys and values by item and sub-key. Values holds, per item,
    /// each value under "sub-key.value name" (a value name has no '.').
    /// </summary>
    public class adiPositionTracker
    {
        public Dictionary<string, Dictionary<string, long>> Values { get; } = new Dictionary<string, Dictionary<string, long>>();

        /// <summary>The item keys, joined by ';' (as 030's SendPositionTracker splits them).</summary>
        public string GetItemKeys() => string.Join(";", Values.Keys);

        /// <summary>The sub-keys of an item (each once, without its value names), joined by ';'.</summary>
        public string GetSubKeys(string itemKey) => Values.TryGetValue(itemKey, out var sub) ? string.Join(";", sub.Keys.Select(k => k.Substring(0, k.LastIndexOf('.'))).Distinct()) : "";

        public long GetSubItemValue(string itemKey, string subKey, string valueName)
            => Values.TryGetValue(itemKey, out var sub) && sub.TryGetValue(subKey + "." + valueName, out var v) ? v : long.MinValue;
    }
}
