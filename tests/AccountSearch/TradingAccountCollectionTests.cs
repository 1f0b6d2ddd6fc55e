/*
 * Tests the account index behind the account search: TradingAccountCollection lists accounts by a
 * "broker-account" name and resolves a name back to an account, and setting FilterSymbolInfo
 * narrows both the list and the lookup. Under a filter, an account counts only when its
 * OrderExchange equals the symbol's exchange code and its symbol types include the symbol's type.
 * Account and Future build the inputs. The first test runs inside a FrameworkTestFolder and hands
 * the module its log first, because the filter logs.
 */
using AccountSearch;
using AccountSearch.Model;
using Client.Tests.I4Framework;
using Puzzle.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Xunit;

namespace Client.Tests.AccountSearch
{
    // The view and its view model need WPF (the view model enables collection synchronization
    // through PresentationFramework); the account index they rest on is tested here.
    [Collection("I4Framework")]
    public class TradingAccountCollectionTests
    {
        /// <summary>
        /// UnionWith adds the given types to the account's set, so calling this with no types, as
        /// the IsContains probes do, adds none.
        /// </summary>
        private static TradingAccount Account(string broker, string account, string exchange, params SymbolType[] types)
        {
            var tradingAccount = new TradingAccount { BrokerId = broker, AccountId = account, OrderExchange = exchange };
            tradingAccount.SymbolTypeHashSet.UnionWith(types);
            return tradingAccount;
        }

        /// <summary>
        /// Only the exchange code matters to the filter here; the symbol string is just shaped like
        /// a TC.F future name.
        /// </summary>
        private static SymbolInfoBase Future(string exchange)
        {
            return new FutureSymbolInfo { Symbol = "TC.F." + exchange + ".X.202406", ExchangeInfo = new ExchangeInfo { Code = exchange } };
        }

        /// <summary>
        /// The filter logs through the module's log. The module's OnInitialized sets it, but that
        /// method names the WPF view, so the test gives the module the log it would resolve.
        /// </summary>
        private static void GiveTheModuleItsLog()
        {
            // The property is static, so SetValue is given a null target.
            typeof(AccountSearchModule).GetProperty(nameof(AccountSearchModule.m_objCommonLogs))
                .SetValue(null, new CommonLogsFactory().GetInstance());
        }

        [Fact]
        public void TheFilterListsTheNamesWithAnAccountOnTheSymbolsExchangeForItsType()
        {
            // Prop's folders point into a temporary directory for the block and are deleted when
            // it ends.
            using (new FrameworkTestFolder())
            {
                GiveTheModuleItsLog();
                var collection = new TradingAccountCollection();
                collection.AddTradingAccount(Account("B1", "A1", "TWF", SymbolType.Futures));
                collection.AddTradingAccount(Account("B1", "A2", "TWF", SymbolType.Stock));
                collection.AddTradingAccount(Account("B1", "A3", "SSE", SymbolType.Futures));
                collection.AddTradingAccount(Account("B1", "A3", "TWF", SymbolType.Options, SymbolType.Futures));

                // Unfiltered, A3's SSE and TWF accounts collapse into one B1-A3 entry, and names
                // keep the order in which they were first added.
                Assert.Equal(new[] { "B1-A1", "B1-A2", "B1-A3" }, collection.FilterCollection);

                collection.FilterSymbolInfo = Future("TWF");
                // With a TWF future, A1 (TWF, Futures) and A3's TWF account (Options and Futures)
                // match. A2 is on TWF but holds only Stock, and A3's SSE account is on another
                // exchange.
                Assert.Equal(new[] { "B1-A1", "B1-A3" }, collection.FilterCollection);

                collection.FilterSymbolInfo = Future("CME");
                // No account is on CME, so the list is empty rather than falling back to every
                // name.
                Assert.Empty(collection.FilterCollection);
            }
        }

        [Fact]
        public void ANameGivesItsFirstAccountUnfilteredAndTheMatchingOneUnderAFilter()
        {
            var collection = new TradingAccountCollection();
            var onSse = Account("B1", "A3", "SSE", SymbolType.Futures);
            var onTwf = Account("B1", "A3", "TWF", SymbolType.Futures);
            collection.AddTradingAccount(onSse);
            collection.AddTradingAccount(onTwf);

            // Without a filter, a name gives the account added first, here the SSE one. An unknown
            // name gives null.
            Assert.Same(onSse, collection.GetRealTradingAccount("B1-A3"));
            Assert.Null(collection.GetRealTradingAccount("B1-A9"));

            collection.FilterSymbolInfo = Future("TWF");
            // Under the TWF filter, the same name now resolves to the TWF account, and the
            // broker-and-account overload agrees.
            Assert.Same(onTwf, collection.GetRealTradingAccount("B1-A3"));
            Assert.Same(onTwf, collection.GetRealTradingAccount("B1", "A3"));

            collection.FilterSymbolInfo = Future("CME");
            // When nothing matches the filter, both overloads give null instead of the first
            // account.
            Assert.Null(collection.GetRealTradingAccount("B1-A3"));
            Assert.Null(collection.GetRealTradingAccount("B1", "A3"));
        }

        [Fact]
        public void ASecondAccountWithTheSameBrokerAccountAndExchangeLeavesTheFirst()
        {
            var collection = new TradingAccountCollection();
            var first = Account("B1", "A1", "TWF", SymbolType.Futures);
            var second = Account("B1", "A1", "TWF", SymbolType.Futures);
            collection.AddTradingAccount(first);
            // The second account repeats broker, account and exchange, so the first one is the
            // account every lookup below returns.
            collection.AddTradingAccount(second);

            Assert.Same(first, collection.GetRealTradingAccount("B1", "A1"));
            Assert.Same(first, collection.GetRealTradingAccount("B1-A1"));
            collection.FilterSymbolInfo = Future("TWF");
            Assert.Same(first, collection.GetRealTradingAccount("B1", "A1"));
            // A fresh instance with the same broker, account and exchange but no symbol types
            // still counts as contained. Changing only the exchange to SSE does not.
            Assert.True(collection.IsContains(Account("B1", "A1", "TWF")));
            Assert.False(collection.IsContains(Account("B1", "A1", "SSE")));
        }
    }
}
