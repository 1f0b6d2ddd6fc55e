/*
 * Runs StockQuoteViewModel without its WPF view. A fake quote service is placed in
 * StockQuoteModule's static field before any view model exists, and a board is built from one
 * rebar variety with two contracts. One test fills the view model's per-account working-quantity
 * and position dictionaries and checks the sums on each row, with and without an account filter.
 * The other starts the board, reads the user-defined subscription names the fake recorded, and
 * feeds data through the OnUserDefineData callback the view model set on the fake. That shows
 * which subscription fills which volatility column, and that unknown names are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StockQuote;
using StockQuote.ViewModels;
using Xunit;

namespace Client.Tests.StockQuote
{
    // The board's view is WPF; its view model (rows, volatility subscriptions, account sums) runs
    // here over a quote service that keeps the user-defined subscriptions it is handed.
    public class StockQuoteViewModelTests
    {
        /// <summary>
        /// The subscribe and unsubscribe calls the board makes are no-ops or recorders. Every other
        /// member throws NotSupportedException, so an unexpected call shows up as a test failure.
        /// </summary>
        private sealed class FakeQuoteService : IQuoteService
        {
            public readonly List<string> UserDefineNames = new List<string>();

            /// <summary>
            /// Only the subscription name is kept; ExtParam is ignored. The volatility test finds
            /// the board's names in this list.
            /// </summary>
            public void SubUserDefine(string Symbol, string ExtParam) => UserDefineNames.Add(Symbol);
            public void UnSubUserDefine(string Symbol, string ExtParam) { }
            public void SubSymbol(string Symbol) { }
            public void UnSubSymbol(string Symbol) { }

            public Action<string, QuoteData> OnQuoteData { get; set; }
            public Action<string, GreeksData> OnGreeksData { get; set; }
            /// <summary>
            /// This is a plain settable property: the view model stores its handler here, and the
            /// test calls it directly to stand in for incoming data.
            /// </summary>
            public Action<string, UserDefineData> OnUserDefineData { get; set; }
            public Action<string, int, int, int> On1SecData { get; set; }
            public Action<string, int, int, int> OnMatchListData { get; set; }
            public Action<string, int, int, int> OnPriceListData { get; set; }
            public Action<string, int, int, int> OnMinKData { get; set; }
            public Action<string, int, int, int> OnDayKData { get; set; }
            public Action<string, int, int, int> OnVolData { get; set; }
            public Action<string, int, int, int> OnHistoryTickData { get; set; }
            public Action OnInitialized { get; set; }
            public Action<string> OnSubSecurityClear { get; set; }
            public Action<string, int, string, object> OnSetTopic { get; set; }
            public void Initialize() => throw new NotSupportedException();
            public void SubGreeks(string Symbol, string GreeksType = "") => throw new NotSupportedException();
            public void UnSubGreeks(string Symbol, string GreeksType = "") => throw new NotSupportedException();
            public void Sub1Sec(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSub1Sec(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubMatchList(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSubMatchList(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubPriceList(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSubPriceList(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubMinK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSubMinK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubDayK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSubDayK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubVolK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSubVolK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "") => throw new NotSupportedException();
            public void UnSubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "") => throw new NotSupportedException();
            public bool IsHoliday(string strDate, string strSymbol) => throw new NotSupportedException();
            public string GetSymbolClassifications(string Classify, string Exchange, string Symbol, string Month, string CallPut) => throw new NotSupportedException();
            public string GetProductCurrency(string Symbol) => throw new NotSupportedException();
            public string GetCurrencyExchangeRate(string Currency) => throw new NotSupportedException();
            public string GetExpirationDate(string Symbol) => throw new NotSupportedException();
            public void DoSomething(int FuncType, int Param1, string Param2, object Param3) => throw new NotSupportedException();
            public SecData Get1SecData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public MatchListData GetMatchListData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public PriceListData GetPriceListData(string Symbol, int StartTime, int EndTime, int Index1, int Index2) => throw new NotSupportedException();
            public MinKData GetMinKData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public DayKData GetDayKData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public VolData GetVolData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public HistoryTickData GetHistoryTickData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public string TCoreConvertToDisplay(string Symbol, long Price) => throw new NotSupportedException();
            public void TopicSub(string Topic) => throw new NotSupportedException();
            public void TopicUnsub(string Topic) => throw new NotSupportedException();
            public void TopicPublish(string Topic, int Param1, string Param2) => throw new NotSupportedException();
        }

        /// <summary>The view model takes the module's quote service once, when its type first loads.</summary>
        private static readonly FakeQuoteService Quotes = Install();

        /// <summary>
        /// Called once, from Quotes' static initializer. Because Board reads Quotes' class, the
        /// static initializer runs before the first view model is built, so the module field
        /// already holds the fake.
        /// </summary>
        private static FakeQuoteService Install()
        {
            var quotes = new FakeQuoteService();
            StockQuoteModule.m_objQuoteService = quotes;
            return quotes;
        }

        /// <summary>
        /// Two contracts of the same variety, so both rows come from one ClassTypeInfo.
        /// </summary>
        private const string Rb05 = "TC.F.SHFE.rb.202405";
        private const string Rb09 = "TC.F.SHFE.rb.202409";

        /// <summary>A board on one variety with two contracts, as a picked class builds it.</summary>
        private static (StockQuoteViewModel, QuoteItemModel, QuoteItemModel) Board()
        {
            // Contracts go into SymbolInfoHashSet, which is where the board's rows come from when
            // Initial is called.
            var variety = new ClassTypeInfo { Name = "Rebar", Code = "rb", ExchangeInfo = new ExchangeInfo { Name = "SHFE", Code = "SHFE" } };
            variety.SymbolInfoHashSet.Add(new FutureSymbolInfo { Symbol = Rb05, Name = "rb2405" });
            variety.SymbolInfoHashSet.Add(new FutureSymbolInfo { Symbol = Rb09, Name = "rb2409" });
            var viewModel = new StockQuoteViewModel();
            viewModel.Initial(new List<ClassTypeInfo> { variety });
            // Only QuoteItemModel entries are kept. Each contract is then picked by display name,
            // and Single fails if one is missing or appears twice.
            var rows = viewModel.ItemsSource.OfType<QuoteItemModel>().ToList();
            return (viewModel, rows.Single(r => r.ContractName == "rb2405"), rows.Single(r => r.ContractName == "rb2409"));
        }

        [Fact]
        public void WorkingQuantitiesAndPositionsAreSummedPerSymbolOverTheFilteredAccounts()
        {
            var (viewModel, rb05, rb09) = Board();
            // As the view files the order service's reports: working quantities by account,
            // positions by broker-account.
            viewModel.dict_workingBuyQty["B-1"] = new Dictionary<string, int> { [Rb05] = 3, [Rb09] = 4 };
            viewModel.dict_workingBuyQty["B-2"] = new Dictionary<string, int> { [Rb05] = 2 };
            viewModel.dict_workingSellQty["B-2"] = new Dictionary<string, int> { [Rb05] = 5 };
            viewModel.dict_acc_position["B-1"] = new Dictionary<string, int> { [Rb05] = 4 };
            viewModel.dict_acc_position["B-2"] = new Dictionary<string, int> { [Rb05] = 1, [Rb09] = -2 };

            // With no account filter, every account counts for rb05: buys 3 (B-1) + 2 (B-2) = 5,
            // sells 5 (B-2), position 4 + 1 = 5.
            viewModel.UpdateWorkingOrderQty(Rb05);
            viewModel.UpdatePosition(new Position { Symbol = Rb05 });
            Assert.Equal((5, 5, 5), (rb05.WorkBuys, rb05.WorkSells, rb05.Position));
            // Only Rb05 was updated, so rb09 still shows zero, even though B-1 has 4 working buys
            // and B-2 holds -2.
            Assert.Equal((0, 0), (rb09.WorkBuys, rb09.Position));

            // An account filter recomputes every row from the listed accounts only.
            viewModel.list_filter_account = new List<string> { "B-1" };
            // Passing null updates every row rather than one symbol.
            viewModel.UpdateWorkingOrderQty(null);
            viewModel.UpdatePosition(null);
            // With only B-1: rb05 buys 3, no sells (B-2's 5 drops out), position 4. rb09 buys 4
            // and position 0, since only B-2 held -2.
            Assert.Equal((3, 0, 4), (rb05.WorkBuys, rb05.WorkSells, rb05.Position));
            Assert.Equal((4, 0, 0), (rb09.WorkBuys, rb09.WorkSells, rb09.Position));
        }

        [Fact]
        public void TheFirstVolatilitySubscriptionFillsHV5ToHV180AndTheSecondHV245()
        {
            var (viewModel, rb05, rb09) = Board();
            // Start makes the user-defined subscriptions; their names are read back from the fake
            // rather than built by the test.
            viewModel.Start();
            // The first subscription for Rb05 is the one whose name carries the symbol after
            // "UD.AEQ." and ends in "_1".
            string first = Quotes.UserDefineNames.First(n => n.StartsWith("UD.AEQ." + Rb05 + ".") && n.EndsWith("_1"));
            // The second subscription's name is the same apart from its last two characters, "_2".
            string second = first.Substring(0, first.Length - 2) + "_2";
            Assert.Contains(second, Quotes.UserDefineNames);

            var data = new UserDefineData(first, Rb05)
            {
                RTHV1String = "11", RTHV2String = "12", RTHV3String = "13", RTHV4String = "14", RTHV5String = "15",
                RTHV6String = "16", RTHV7String = "17", RTHV8String = "18", RTHV9String = "19", RTHV10String = "20"
            };
            // The first subscription's ten fields fill the columns in order: RTHV1String "11" goes
            // to HV5, and so on up to RTHV10String "20" in HV180.
            Quotes.OnUserDefineData(first, data);
            Assert.Equal(new[] { "11", "12", "13", "14", "15", "16", "17", "18", "19", "20" },
                new[] { rb05.HV5, rb05.HV10, rb05.HV20, rb05.HV30, rb05.HV40, rb05.HV60, rb05.HV80, rb05.HV90, rb05.HV120, rb05.HV180 });
            // The first subscription never sets HV245.
            Assert.Null(rb05.HV245);

            // The second subscription's first field fills HV245 and leaves HV180 at the "20" the
            // first one wrote.
            Quotes.OnUserDefineData(second, new UserDefineData(second, Rb05) { RTHV1String = "30" });
            Assert.Equal("30", rb05.HV245);
            Assert.Equal("20", rb05.HV180);

            // A name this board did not subscribe (another board's guid) changes nothing.
            string other = "UD.AEQ." + Rb09 + "." + Guid.NewGuid() + "_1";
            // The name has the right prefix and suffix but a middle part this board never
            // subscribed, so no row takes the data and rb09's HV5 stays null.
            Quotes.OnUserDefineData(other, new UserDefineData(other, Rb09) { RTHV1String = "99" });
            Assert.Null(rb09.HV5);
            viewModel.Stop();
        }
    }
}
