using I4Framework;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StrategySetting.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using TCoreAPI;

namespace StrategySetting.ViewModels
{
    /// <summary>
    /// The strategy list: one StrategyItem per strategy of OrderStrategy.ini, the quotes and greeks
    /// of their legs, and per strategy the Greek totals and the Bid, Ask and Theory prices of its
    /// legs times its quantity (as 037's and 012's view models total one strategy).
    /// </summary>
    public class StrategySettingViewModel : BindableBase
    {
        private static readonly IQuoteService QuoteAPI = StrategySettingModule.QuoteService;

        public readonly IOrderService TradeAPI = StrategySettingModule.OrderService;

        public StrategySettingView view;

        public ObservableCollection<StrategyItem> strategyItems = new ObservableCollection<StrategyItem>();

        /// <summary>Subscribed strategies; a leg shared by several is subscribed once (counted).</summary>
        private readonly List<StrategyItem> list_sub_item = new List<StrategyItem>();
        private readonly Dictionary<string, int> dict_symbol_sub_count = new Dictionary<string, int>();
        private readonly Dictionary<string, int> dict_underlying_sub_count = new Dictionary<string, int>();
        private readonly object subLock = new object();

        private readonly Dictionary<string, long> dict_underlying_price = new Dictionary<string, long>();
        private readonly Dictionary<string, long> dict_symbol_delta = new Dictionary<string, long>();
        private readonly Dictionary<string, long> dict_symbol_gamma = new Dictionary<string, long>();
        private readonly Dictionary<string, long> dict_symbol_theta = new Dictionary<string, long>();
        private readonly Dictionary<string, long> dict_symbol_vega = new Dictionary<string, long>();
        private readonly Dictionary<string, long> dict_symbol_bid = new Dictionary<string, long>();
        private readonly Dictionary<string, long> dict_symbol_ask = new Dictionary<string, long>();
        private readonly Dictionary<string, long> dict_symbol_theory = new Dictionary<string, long>();

        private Queue<string> greeksQueue = new Queue<string>();
        private Timer greeksTimer;
        private Queue<string> quoteQueue = new Queue<string>();
        private Timer quoteTimer;

        public StrategySettingViewModel()
        {
        }

        public void SetServiceEvents()
        {
            lock (QuoteAPI)
            {
                QuoteAPI.OnQuoteData += OnQuoteData;
                QuoteAPI.OnGreeksData += OnGreeksData;
                QuoteAPI.OnSetTopic += OnSetTopic;
                QuoteAPI.TopicSub("App_MarginIsInteger");
            }
            lock (TradeAPI)
            {
                TradeAPI.OnAccountUpdate += OnAccountUpdate;
            }
        }

        public void UnSetServiceEvents()
        {
            lock (QuoteAPI)
            {
                QuoteAPI.TopicUnsub("App_MarginIsInteger");
                QuoteAPI.OnQuoteData -= OnQuoteData;
                QuoteAPI.OnGreeksData -= OnGreeksData;
                QuoteAPI.OnSetTopic -= OnSetTopic;
            }
            lock (TradeAPI)
            {
                TradeAPI.OnAccountUpdate -= OnAccountUpdate;
            }
        }

        /// <summary>
        /// Rebuilds the account list that the account settings window offers, one entry per
        /// BrokerId and AccountId pair.
        /// </summary>
        public void OnAccountUpdate()
        {
            Common.list_tradingAccount.Clear();
            foreach (TradingAccount account in TradeAPI.GetTradingAccount().ToList())
            {
                if (!Common.list_tradingAccount.Any(a => a.BrokerId == account.BrokerId && a.AccountId == account.AccountId))
                {
                    Common.list_tradingAccount.Add(account);
                }
            }
        }

        private void OnQuoteData(string symbol, QuoteData quote)
        {
            if (dict_symbol_sub_count.ContainsKey(symbol))
            {
                dict_symbol_bid[symbol] = quote.Bid;
                dict_symbol_ask[symbol] = quote.Ask;
                StartQuoteTimer();
            }
            // The underlying's price weighs the options' gamma.
            if (dict_underlying_sub_count.ContainsKey(symbol))
            {
                dict_underlying_price[symbol] = quote.TradingPrice;
                StartGreeksTimer();
            }
        }

        private void OnGreeksData(string symbol, GreeksData greeks)
        {
            if (dict_symbol_sub_count.ContainsKey(symbol))
            {
                // long.MinValue is "no value" and counts as 0.
                dict_symbol_delta[symbol] = greeks.Delta == long.MinValue ? 0 : greeks.Delta;
                dict_symbol_gamma[symbol] = greeks.Gamma == long.MinValue ? 0 : greeks.Gamma;
                dict_symbol_theta[symbol] = greeks.Theta == long.MinValue ? 0 : greeks.Theta;
                dict_symbol_vega[symbol] = greeks.Vega == long.MinValue ? 0 : greeks.Vega;
                dict_symbol_theory[symbol] = greeks.TV;
                StartGreeksTimer();
                StartQuoteTimer();
            }
        }

        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            if (strTopic == "App_MarginIsInteger")
            {
                StartGreeksTimer();
            }
        }

        /// <summary>
        /// Folds a burst of greeks and quantity changes into one recalculation 2 seconds later.
        /// </summary>
        public void StartGreeksTimer()
        {
            greeksQueue.Enqueue("1");
            if (greeksTimer == null)
            {
                greeksTimer = new Timer(UpdateGreeks, null, 2 * 1000, 0);
            }
        }

        /// <summary>
        /// Folds a burst of quotes and quantity changes into one recalculation 1 second later.
        /// </summary>
        public void StartQuoteTimer()
        {
            quoteQueue.Enqueue("1");
            if (quoteTimer == null)
            {
                quoteTimer = new Timer(UpdateQuote, null, 1000, 0);
            }
        }

        /// <summary>
        /// Per strategy, each leg weighs its quantity times the strategy's: options by their
        /// greeks (scaled by 10^10; delta by another 100; gamma half-weighted on the square of one
        /// percent of the underlying's price), other legs by one delta a contract.
        /// </summary>
        private void UpdateGreeks(object state)
        {
            if (greeksTimer != null)
            {
                greeksTimer.Dispose();
                greeksTimer = null;
            }
            if (greeksQueue.Count == 0)
            {
                return;
            }
            greeksQueue.Clear();

            string format = Func.GetAppGlobalPermanentData("MarginIsInteger", "0", false) == "1" ? "N0" : "N";
            foreach (StrategyItem item in strategyItems.ToList())
            {
                decimal delta = 0;
                decimal gamma = 0;
                decimal theta = 0;
                decimal vega = 0;
                foreach (KeyValuePair<string, int> leg in item.dict_SymbolQty)
                {
                    string symbol = leg.Key;
                    int qty = leg.Value * item.Qty;
                    decimal multiplier;
                    if (!decimal.TryParse(Util.GetSingleInstrumentInfo("6", symbol), out multiplier))
                    {
                        multiplier = 1;
                    }
                    if (!symbol.StartsWith("TC.O"))
                    {
                        delta += multiplier * qty;
                        continue;
                    }
                    if (dict_symbol_delta.TryGetValue(symbol, out long d))
                    {
                        delta += (decimal)d * multiplier / 10000000000 / 100 * qty;
                    }
                    if (dict_symbol_theta.TryGetValue(symbol, out long th))
                    {
                        theta += (decimal)th * multiplier / 10000000000 * qty;
                    }
                    if (dict_symbol_vega.TryGetValue(symbol, out long v))
                    {
                        vega += (decimal)v * multiplier / 10000000000 * qty;
                    }
                    string underlying = Util.GetSingleInstrumentInfo("Underlying", symbol);
                    if (dict_underlying_price.TryGetValue(underlying, out long price) && dict_symbol_gamma.TryGetValue(symbol, out long g))
                    {
                        decimal onePercent = (decimal)price / 10000000000 * 0.01m;
                        gamma += 0.5m * g * multiplier / 10000000000 * qty * onePercent * onePercent;
                    }
                }
                item.Delta = delta.ToString(format);
                item.Gamma = gamma.ToString(format);
                item.Theta = theta.ToString(format);
                item.Vega = vega.ToString(format);
            }
        }

        /// <summary>
        /// Per strategy: Bid sells it (bought legs at their bid, sold legs at their ask), Ask buys
        /// it (bought legs at their ask, sold legs at their bid), Theory at the legs' theoretical
        /// values; each leg times its quantity and the strategy's. A leg without a price leaves
        /// that price empty.
        /// </summary>
        private void UpdateQuote(object state)
        {
            if (quoteTimer != null)
            {
                quoteTimer.Dispose();
                quoteTimer = null;
            }
            if (quoteQueue.Count == 0)
            {
                return;
            }
            quoteQueue.Clear();

            foreach (StrategyItem item in strategyItems.ToList())
            {
                decimal? bid = 0;
                decimal? ask = 0;
                decimal? theory = 0;
                foreach (KeyValuePair<string, int> leg in item.dict_SymbolQty)
                {
                    int qty = leg.Value * item.Qty;
                    bid += qty * Price(qty > 0 ? dict_symbol_bid : dict_symbol_ask, leg.Key);
                    ask += qty * Price(qty > 0 ? dict_symbol_ask : dict_symbol_bid, leg.Key);
                    theory += qty * Price(dict_symbol_theory, leg.Key);
                }
                item.Bid = bid.HasValue ? bid.Value.ToString("0.####") : "";
                item.Ask = ask.HasValue ? ask.Value.ToString("0.####") : "";
                item.Theory = theory.HasValue ? theory.Value.ToString("0.####") : "";
            }
        }

        private static decimal? Price(Dictionary<string, long> prices, string symbol)
        {
            if (prices.TryGetValue(symbol, out long price) && price != long.MinValue)
            {
                return (decimal)price / 10000000000;
            }
            return null;
        }

        /// <summary>
        /// Subscribes the quotes and greeks of a strategy's legs (every listed strategy when item
        /// is null), and of the options' underlyings.
        /// </summary>
        public void SubSymbols(StrategyItem item)
        {
            lock (subLock)
            {
                foreach (StrategyItem strategy in item == null ? strategyItems.ToList() : new List<StrategyItem> { item })
                {
                    if (list_sub_item.Contains(strategy))
                    {
                        continue;
                    }
                    list_sub_item.Add(strategy);
                    foreach (string symbol in strategy.dict_SymbolQty.Keys)
                    {
                        SubSymbol(symbol);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the subscriptions of a strategy (of every subscribed one when item is null).
        /// </summary>
        public void UnSubSymbols(StrategyItem item)
        {
            lock (subLock)
            {
                foreach (StrategyItem strategy in item == null ? list_sub_item.ToList() : new List<StrategyItem> { item })
                {
                    if (!list_sub_item.Remove(strategy))
                    {
                        continue;
                    }
                    foreach (string symbol in strategy.dict_SymbolQty.Keys)
                    {
                        UnSubSymbol(symbol);
                    }
                }
            }
        }

        private void SubSymbol(string symbol)
        {
            if (Count(dict_symbol_sub_count, symbol, 1) == 1)
            {
                QuoteAPI.SubSymbol(symbol);
                QuoteAPI.SubGreeks(symbol, "");
            }
            if (symbol.StartsWith("TC.O"))
            {
                string underlying = Util.GetSingleInstrumentInfo("Underlying", symbol);
                if (Count(dict_underlying_sub_count, underlying, 1) == 1)
                {
                    QuoteAPI.SubSymbol(underlying);
                }
            }
        }

        private void UnSubSymbol(string symbol)
        {
            if (Count(dict_symbol_sub_count, symbol, -1) == 0)
            {
                QuoteAPI.UnSubSymbol(symbol);
                QuoteAPI.UnSubGreeks(symbol, "");
            }
            if (symbol.StartsWith("TC.O"))
            {
                string underlying = Util.GetSingleInstrumentInfo("Underlying", symbol);
                if (Count(dict_underlying_sub_count, underlying, -1) == 0)
                {
                    QuoteAPI.UnSubSymbol(underlying);
                }
            }
        }

        /// <summary>Moves a subscription count by step; a count back at 0 leaves the map.</summary>
        private static int Count(Dictionary<string, int> counts, string symbol, int step)
        {
            counts.TryGetValue(symbol, out int count);
            count += step;
            if (count > 0)
            {
                counts[symbol] = count;
            }
            else
            {
                counts.Remove(symbol);
            }
            return count;
        }
    }
}
