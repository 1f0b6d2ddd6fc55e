/*
 * Boots a workspace holding only the quote-service module, then tests its quote, symbol and
 * trading-session services, using the quote client the service keeps as the server side. xUnit
 * builds one QuoteServiceStart per test class and shares it with every test, so symbols and
 * instrument fields pushed by one test stay for the next. For that reason each test removes its
 * handlers and subscriptions in a finally block. Quotes go from Push through the service's worker
 * to OnQuoteData handlers, which fill a BlockingCollection the test takes from with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Client.Tests.I4Framework;
using Master2;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCQuoteWrapperAPILib;
using Xunit;
using Util = global::TCoreAPI.Util;

namespace Client.Tests.TCoreQuoteService
{
    /// <summary>
    /// The workspace start with 011's module alone, connected as the host connects it: the quote
    /// service, the symbol service and the trading sessions the module registers.
    /// </summary>
    public sealed class QuoteServiceStart : IDisposable
    {
        /// <summary>
        /// Created with the fixture and disposed in Dispose, so it lives exactly as long as the
        /// shared services.
        /// </summary>
        private readonly FrameworkTestFolder folder = new FrameworkTestFolder();

        public QuoteServiceStart()
        {
            var start = new ServiceOnlyStart();
            start.Run();
            // Quotes and Symbols resolve to the same object, as
            // TheModuleRegistersOneServiceForQuotesAndSymbols checks.
            Quotes = start.Container.Resolve<IQuoteService>();
            Symbols = start.Container.Resolve<ISymbolInfoService>();
            Sessions = start.Container.Resolve<BrabeZoSessionService>();

            // The host's message after MainWindowReady: the service connects its quote client,
            // whose symbol classifications are then read (empty here).
            global::I4Framework.Func.SendMessage(this, global::I4Framework.Define.MessageType.Framework, null, "I4_SystemReady");
            // Polls for up to 10 s; if the flag never turns true, Assert.True throws in the
            // constructor and every test of the class fails.
            Assert.True(SpinWait.SpinUntil(() => Symbols.IsSymbolInfoServiceReady, 10000));
            // The quote client the service holds; the tests play the server on it.
            Server = (TCQuoteAPIEx)Quotes.GetType().GetField("_quoteApi", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        public IQuoteService Quotes { get; }
        public ISymbolInfoService Symbols { get; }
        public BrabeZoSessionService Sessions { get; }
        public TCQuoteAPIEx Server { get; }

        /// <summary>
        /// Only the folder is released; the resolved services and the quote client are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            folder.Dispose();
        }

        private sealed class ServiceOnlyStart : WorkspaceBootstrapper
        {
            /// <summary>
            /// Passes null to the base bootstrapper's constructor.
            /// </summary>
            public ServiceOnlyStart() : base(null)
            {
            }

            protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
            {
                // The catalogue gets only this module, so only what the quote-service module
                // registers is there to resolve.
                moduleCatalog.AddModule<global::TCoreQuoteService.TCoreQuoteServiceModule>();
            }
        }
    }

    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, which these tests rely
    /// on because they share the fixture's services and the framework message call.
    /// </summary>
    [Collection("I4Framework")]
    public class QuoteServiceTests : IClassFixture<QuoteServiceStart>
    {
        private readonly QuoteServiceStart start;

        public QuoteServiceTests(QuoteServiceStart start)
        {
            this.start = start;
        }

        [Fact]
        public void TheModuleRegistersOneServiceForQuotesAndSymbols()
        {
            // Assert.Same passes only when one object implements both interfaces, not two equal
            // ones.
            Assert.Same(start.Quotes, start.Symbols);
        }

        [Fact]
        public void SymbolLookupGivesThePageAskedOfTheSymbolsTheFilterFinds()
        {
            // Each entry is "symbol,name". A lowercase filter "nq.2" still finds the three NQ
            // futures, so matching ignores case. The option's code has "NQO.2" rather than "NQ.2",
            // so it is left out.
            start.Server.PushSymbols("TC.F.SIMX.NQ.202412,NQ Dec", "TC.F.SIMX.NQ.202503,NQ Mar", "TC.F.SIMX.NQ.202506,NQ Jun",
                "TC.O.SIMX.NQO.202412.C.21000,NQ Dec 21000 Call", "TC.S.SIMX.ACME,Acme");

            // Page 0 of size 2 holds matches 0 and 1. Page 1 holds match 2, the June contract, and
            // TotalCount still counts all 3.
            SymbolLookupStruct first = start.Symbols.SymbolLookup(0, 2, "nq.2");
            SymbolLookupStruct second = start.Symbols.SymbolLookup(1, 2, "nq.2");

            Assert.Equal(3, first.TotalCount);
            Assert.Equal(new[] { "TC.F.SIMX.NQ.202412", "TC.F.SIMX.NQ.202503" }, first.SymbolList.ConvertAll(s => s.Symbol));
            Assert.Equal(1, second.PageIndex);
            Assert.Equal(3, second.TotalCount);
            // Parsing "TC.F.SIMX.NQ.202506": F makes a FutureSymbolInfo, and the fields give
            // exchange SIMX, class NQ and month 202506.
            FutureSymbolInfo june = Assert.IsType<FutureSymbolInfo>(Assert.Single(second.SymbolList));
            Assert.Equal("TC.F.SIMX.NQ.202506", june.Symbol);
            Assert.Equal("NQ Jun", june.Name);
            Assert.Equal("SIMX", june.ExchangeInfo.Code);
            Assert.Equal("NQ", june.ClassTypeInfo.Code);
            Assert.Equal("202506", june.Month);

            // The symbol code tells the kind; an option carries its side and strike.
            OptionSymbolInfo call = Assert.IsType<OptionSymbolInfo>(Assert.Single(start.Symbols.SymbolLookup(0, 10, "call").SymbolList));
            // "call" is only in the option's name, not its symbol, so names are searched too. The
            // ".C.21000" tail gives side Call and strike 21000.
            Assert.Equal(CallPutTypeEnum.Call, call.CallPutType);
            Assert.Equal("21000", call.Strike);
            // A symbol found once is the same object on every later page and lookup.
            Assert.Same(june, start.Symbols.GetSymbolInfo("TC.F.SIMX.NQ.202506"));
        }

        [Fact]
        public void AFilterThatFindsNothingGivesAnEmptyPage()
        {
            // Pushes a symbol the filter below cannot match, so the lookup has data to search and
            // still finds nothing.
            start.Server.PushSymbols("TC.S.SIMY.WIDGET,Widget Corp");

            SymbolLookupStruct page = start.Symbols.SymbolLookup(0, 20, "no such symbol");

            Assert.Equal(0, page.TotalCount);
            Assert.Empty(page.SymbolList);
            // An unknown symbol gives null, not an exception.
            Assert.Null(start.Symbols.GetSymbolInfo("TC.S.SIMY.NOSUCH"));
        }

        [Fact]
        public void TheExchangesClassesAndContractsAreTheClassificationsTheServerHolds()
        {
            // Each path the server holds: exchange, class, contract; every change reloads the catalogue.
            int reloads = 0;
            // The counter uses Interlocked and Volatile.Read because the wait reads it while the
            // handler may run on another thread.
            Action reloaded = () => Interlocked.Increment(ref reloads);
            start.Symbols.SymbolInfoUpdate += reloaded;
            try
            {
                // Arguments are the kind, "exchange,name", "class,name" and "symbol,name". The
                // second push adds a month to an existing class rather than a new class.
                start.Server.PushSymbolClassifications("FUT", "SIMC,Sim Exchange", "IDX,Index futures", "TC.F.SIMC.IDX.202406,Index Jun");
                start.Server.PushSymbolClassifications("FUT", "SIMC,Sim Exchange", "IDX,Index futures", "TC.F.SIMC.IDX.202409,Index Sep");
                start.Server.PushSymbolClassifications("FUT", "SIMC,Sim Exchange", "MINI,Mini index", "TC.F.SIMC.MINI.202406,Mini Jun");
                start.Server.PushSymbolClassifications("OPT", "SIMC,Sim Exchange", "IDXO,Index options", "TC.O.SIMC.IDXO.202406.C.100,Index Jun 100 Call");
                // GetClassInfos can return null before a load, so ?. keeps the wait polling
                // instead of throwing. Expected months: IDX has 202406 and 202409, MINI has
                // 202406, which is 3.
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref reloads) >= 4
                    && start.Symbols.GetClassInfos(SymbolType.Futures)?.Sum(c => c.MonthList.Count) == 3
                    && start.Symbols.GetClassInfos(SymbolType.Options)?.Count == 1, 10000), "not loaded");
            }
            finally
            {
                // The handler is removed even on failure, so later tests sharing the fixture do
                // not keep counting.
                start.Symbols.SymbolInfoUpdate -= reloaded;
            }

            List<ClassTypeInfo> futures = start.Symbols.GetClassInfos(SymbolType.Futures);
            // Sorted before comparing, so the order in which the service lists classes does not
            // matter.
            Assert.Equal(new[] { "IDX", "MINI" }, futures.Select(c => c.Code).OrderBy(c => c));
            ClassTypeInfo index = futures.Single(c => c.Code == "IDX");
            Assert.Equal("Index futures", index.Name);
            Assert.Equal(new[] { "202406", "202409" }, index.MonthList);
            Assert.Equal("SIMC", index.ExchangeInfo.Code);
            // The exchange, its classes and their symbols point at one another; Contains and Same
            // check links between objects, not copies.
            Assert.Contains(index, index.ExchangeInfo.ClassTypeInfoHashSet);
            Assert.Same(index, index.SymbolInfoHashSet.Single(s => s.Symbol == "TC.F.SIMC.IDX.202409").ClassTypeInfo);
            ClassTypeInfo options = Assert.Single(start.Symbols.GetClassInfos(SymbolType.Options));
            Assert.Equal("IDXO", options.Code);
            // The strike is read from the ".C.100" end of the option symbol.
            Assert.Equal(new[] { "100" }, options.StrikeList);
        }

        [Fact]
        public void TheMinuteBarsAChartAsksForComeOneByOneInTheSymbolsPrices()
        {
            const string symbol = "TC.F.SIMK.IDX.202406";
            // Gives the symbol a tick size and empty trading hours before its bars arrive.
            Seed(symbol, "", "0.25");
            // The first argument matches the 4 days the chart asks for. Prices are raw server
            // integers scaled by 10^10.
            start.Server.PushHistory(4, symbol,
                new TechanicalAnalysisItem { ItemIndex = 0, Date = 20240603, Time = 10100, Open = 172500000000000L, High = 172525000000000L, Low = 172475000000000L, Close = 172525000000000L, Volume = 12 },
                new TechanicalAnalysisItem { ItemIndex = 1, Date = 20240603, Time = 10200, Open = 172525000000000L, High = 172550000000000L, Low = 172500000000000L, Close = 172550000000000L, Volume = 7 });
            var counts = new BlockingCollection<Tuple<string, int, int, int>>();
            // The handler records each answer as (symbol, start, end, count).
            Action<string, int, int, int> onMinK = (s, startTime, endTime, count) => counts.Add(Tuple.Create(s, startTime, endTime, count));
            start.Quotes.OnMinKData += onMinK;
            try
            {
                // As the candle chart (043) asks: four days, then each bar by index.
                start.Quotes.SubMinK(symbol, 4, 4);
                // The answer may come on another thread; TryTake waits up to 10 s.
                Assert.True(counts.TryTake(out var answer, 10000), "no answer");
                Assert.Equal(Tuple.Create(symbol, 4, 4, 2), answer);

                MinKData first = start.Quotes.GetMinKData(symbol, 4, 4, 0);
                MinKData last = start.Quotes.GetMinKData(symbol, 4, 4, 1);
                // Worked: 172500000000000 / 10^10 = 17250.0 and 172525000000000 / 10^10 = 17252.5.
                // The prices come back as strings, so they are compared as doubles.
                Assert.Equal(new[] { 17250.0, 17252.5, 17247.5, 17252.5 },
                    new[] { first.OpenString, first.HighString, first.LowString, first.CloseString }.Select(Convert.ToDouble));
                Assert.Equal(20240603, first.Date);
                Assert.Equal(10100, first.Time);
                Assert.Equal(12L, first.Volume);
                // Only the bar at the highest index, 1 of 2, reports IsLast.
                Assert.False(first.IsLast);
                Assert.Equal(17255.0, Convert.ToDouble(last.CloseString));
                Assert.True(last.IsLast);
            }
            finally
            {
                start.Quotes.OnMinKData -= onMinK;
                // Unsubscribes with the same arguments it subscribed with.
                start.Quotes.UnSubMinK(symbol, 4, 4);
            }
        }

        [Fact]
        public void ASubscribedSymbolsQuotesReachTheSubscriberUntilItUnsubscribes()
        {
            // Three futures on one exchange: one subscribed at the start, one never subscribed,
            // and one subscribed after the first is dropped.
            const string subscribed = "TC.F.SIMZ.ES.202412", other = "TC.F.SIMZ.NQ.202412", later = "TC.F.SIMZ.YM.202412";
            var received = new BlockingCollection<QuoteData>();
            Action<string, QuoteData> subscriber = (symbol, quote) => received.Add(quote);
            start.Quotes.OnQuoteData += subscriber;
            try
            {
                // The subscription reaches the client later, so PushUntilReceived keeps sending
                // until the first quote arrives.
                start.Quotes.SubSymbol(subscribed);
                QuoteData first = PushUntilReceived(subscribed, 60250000000000L, received);
                Assert.Equal(SymbolType.Futures, first.SymbolType);
                Assert.Equal(60250000000000L, first.TradingPrice);

                // Another symbol's quote does not come; the subscribed one's next quote does.
                Push(other, 21000);
                // Take returns the oldest item. So seeing the subscribed symbol here shows the
                // other symbol's quote, pushed first, was not delivered.
                Push(subscribed, 60260000000000L);
                QuoteData next = Take(received);
                Assert.Equal(subscribed, next.Symbol);
                Assert.Equal(60260000000000L, next.TradingPrice);

                // After unsubscribing, its quotes stop; a symbol subscribed after it gets its quotes.
                start.Quotes.UnSubSymbol(subscribed);
                // Subscribing a new symbol and waiting for its quote also gives the worker time to
                // act on the unsubscribe.
                start.Quotes.SubSymbol(later);
                PushUntilReceived(later, 1, received);
                Push(subscribed, 60270000000000L);
                Push(later, 2);
                // The dropped symbol's quote was pushed first. Had it been delivered, it would
                // have come out of Take before later's.
                Assert.Equal(later, Take(received).Symbol);
                // Nothing else is left queued, so the dropped symbol's quote was not delivered at
                // all.
                Assert.Equal(0, received.Count);
            }
            finally
            {
                start.Quotes.OnQuoteData -= subscriber;
                start.Quotes.UnSubSymbol(later);
            }
        }

        [Fact]
        public void ASymbolTwoWidgetsShowKeepsItsQuotesWhenOneOfThemUnsubscribes()
        {
            const string shared = "TC.F.SIMZ.RTY.202412", marker = "TC.F.SIMZ.CL.202412";
            var received = new BlockingCollection<QuoteData>();
            Action<string, QuoteData> subscriber = (symbol, quote) => received.Add(quote);
            start.Quotes.OnQuoteData += subscriber;
            try
            {
                // A futures grid and a candle chart on the same symbol, through the one service;
                // the chart closes.
                start.Quotes.SubSymbol(shared);
                // A second subscription to the same symbol. Its quotes should survive one
                // unsubscribe, as with two widgets on one symbol.
                start.Quotes.SubSymbol(shared);
                PushUntilReceived(shared, 1, received);
                start.Quotes.UnSubSymbol(shared);
                start.Quotes.SubSymbol(marker);
                // Waiting for the marker's quote gives the worker time to handle the unsubscribe
                // before the shared symbol is pushed again.
                PushUntilReceived(marker, 1, received);

                // A quote arriving now shows one subscription is still held after one of the two
                // was removed.
                Push(shared, 2);
                Assert.Equal(shared, Take(received).Symbol);
            }
            finally
            {
                start.Quotes.OnQuoteData -= subscriber;
                start.Quotes.UnSubSymbol(shared);
                start.Quotes.UnSubSymbol(marker);
            }
        }

        [Fact]
        public void OfTwoQuotesOfASymbolWaitingForTheWorkerTheNewerIsDelivered()
        {
            const string symbol = "TC.F.SIMZ.GC.202412";
            var received = new BlockingCollection<QuoteData>();
            Action<string, QuoteData> subscriber = (s, quote) => received.Add(quote);
            start.Quotes.OnQuoteData += subscriber;
            try
            {
                // The first quote is drained before the lock is taken, so only the two quotes
                // pushed under the lock can arrive.
                start.Quotes.SubSymbol(symbol);
                PushUntilReceived(symbol, 1, received);
                // The worker takes the waiting quotes under this lock, so both wait for it together.
                object waiting = start.Quotes.GetType().GetField("_QuoteUpdateDicct_", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // Holding the worker's lock keeps both pushes waiting together instead of being
                // taken one at a time.
                lock (waiting)
                {
                    Push(symbol, 2);
                    Push(symbol, 3);
                }
                // Take returns the first quote delivered. Getting 3 rather than 2 shows the newer
                // quote replaced the older one while they waited.
                Assert.Equal(3, Take(received).TradingPrice);
            }
            finally
            {
                start.Quotes.OnQuoteData -= subscriber;
                start.Quotes.UnSubSymbol(symbol);
            }
        }

        private void Push(string symbol, long price)
        {
            // Every test quote goes out as a futures quote with only Symbol and TradingPrice set.
            start.Server.PushQuoteData(2, 1, new QuoteDataFuture { Symbol = symbol, TradingPrice = price });
        }

        /// <summary>The subscription reaches the client on the service's worker: quotes are sent until one arrives.</summary>
        private QuoteData PushUntilReceived(string symbol, long price, BlockingCollection<QuoteData> received)
        {
            // quote is left null if TryTake times out, so the NotNull assert below reports the 10
            // s timeout.
            QuoteData quote;
            // Resends every 50 ms, the TryTake timeout, for up to 10 s.
            DateTime until = DateTime.Now.AddSeconds(10);
            do
            {
                Push(symbol, price);
            }
            while (!received.TryTake(out quote, 50) && DateTime.Now < until);
            // On timeout, quote is the null that TryTake left, so this assert fails.
            Assert.NotNull(quote);
            Assert.Equal(symbol, quote.Symbol);
            // Quotes sent before the first arrived may still be on their way.
            Thread.Sleep(300);
            // Drains everything that arrived during the pause, so later Take calls see only quotes
            // pushed afterwards.
            while (received.TryTake(out _)) { }
            return quote;
        }

        private static QuoteData Take(BlockingCollection<QuoteData> received)
        {
            // Fails after 10 s instead of blocking forever when nothing arrives.
            Assert.True(received.TryTake(out QuoteData quote, 10000));
            return quote;
        }

        [Fact]
        public void ASymbolsSessionsComeFromItsTradableTimeIncludingOneOverMidnight()
        {
            // The server gives the sessions in UTC; the service adds the local offset in whole hours.
            int offset = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours;
            // Turns a local hour into the server's UTC text. With an offset of +1, utc(8, 45)
            // gives "07:45" and utc(3, 0) gives "02:00".
            Func<int, int, string> utc = (hour, minute) => (hour - offset).ToString("00") + ":" + minute.ToString("00");
            Seed("TC.F.SIMW.CL.202412", utc(8, 45) + "~" + utc(13, 45) + ";" + utc(21, 0) + "~" + utc(3, 0));
            Seed("TC.F.SIMW.GC.202412", "");
            // (Monday − today + 7) % 7 days ahead: today if Monday, tomorrow if Sunday, 6 days
            // ahead if Tuesday.
            DateTime monday = DateTime.Today.AddDays(((int)DayOfWeek.Monday - (int)DateTime.Today.DayOfWeek + 7) % 7);

            WeekTradingSession week = start.Sessions.GetTradingSession("TC.F.SIMW.CL.202412", monday);

            // The week table has one entry per day of the week, 7 in all.
            Assert.Equal(7, week.Count);
            // 10:00 falls in 08:45–13:45, 15:00 falls between the sessions, and 23:30 falls in
            // 21:00–03:00, which ends the next day.
            Assert.True(week.InSession(monday.AddHours(10)));
            Assert.False(week.InSession(monday.AddHours(15)));
            Assert.True(week.InSession(monday.AddHours(23).AddMinutes(30)));
            Assert.True(week[DayOfWeek.Monday].OverDay);
            // Beyond a year from today the table no longer holds.
            Assert.False(week.InSession(monday.AddYears(2).AddHours(10)));
            // The table is built once per symbol.
            Assert.Same(week, start.Sessions.GetTradingSession("TC.F.SIMW.CL.202412"));
            // A symbol without trading hours is never in session.
            Assert.False(start.Sessions.GetTradingSession("TC.F.SIMW.GC.202412", monday).InSession(monday.AddHours(10)));
        }

        [Fact]
        public void TheAtTheMoneyStrikeIsTheOneWhoseCallAndPutPricesAreClosest()
        {
            // Strikes 100 and 110 around a reference price of 105: the 110 pair (3 and 3.5) is
            // closer than the 100 pair (7 and 2).
            const string root = "TC.O.SIMP.PO.202412", underlying = "TC.F.SIMP.PF.202412";
            // Every instrument key is blanked, then only Underlying is set, so the option's
            // instrument fields name nothing but its underlying future.
            var fields = new Dictionary<string, string>();
            foreach (string key in Util.InstrumentKeys) fields[key] = "";
            fields["Underlying"] = underlying;
            Util.SetInstrumentFields(root + ".C.100", fields);
            foreach (string strike in new[] { "C.100", "P.100", "C.110", "P.110" })
                start.Server.PushSymbolClassifications("OPT", "SIMP,Sim Parity", "PO,Parity options", root + "." + strike + "," + strike);
            // Waits until both strikes, 100 and 110, are in the class's strike list, which needs
            // both call and put pushes to have loaded.
            Assert.True(SpinWait.SpinUntil(() => start.Symbols.GetSymbolInfo(root + ".P.110")?.ClassTypeInfo?.StrikeList.Count == 2, 10000));
            var platforms = Platforms();
            var replies = new BlockingCollection<object>();
            // The answer comes on the ReturnParityByRef channel, so this handler queues it for the
            // test to take.
            Action<object> reply = replies.Add;
            var returned = platforms.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.ReturnParityByRef);
            returned.Subscribe(reply);
            // The service takes quotes in only while a widget listens to them.
            Action<string, QuoteData> widget = (symbol, quote) => { };
            // The listener does nothing; it only keeps quote intake switched on while the parity
            // request is served.
            start.Quotes.OnQuoteData += widget;
            try
            {
                // The request names one leg, C.100, and the service is expected to answer with the
                // whole chain's at-the-money leg.
                platforms.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.QueryParityByRef).Publish(Tuple.Create(root + ".C.100"));
                // Reference prices in tenths; the server scales prices by 10^10.
                var tenths = new Dictionary<string, long> { { underlying, 1050 }, { root + ".C.100", 70 }, { root + ".P.100", 20 }, { root + ".C.110", 30 }, { root + ".P.110", 35 } };
                // Worked: 1050 tenths × 10^9 = 1.05×10^12, and divided by 10^10 gives 105.
                // Likewise C.100 = 7, P.100 = 2, C.110 = 3 and P.110 = 3.5.
                object answer = null;
                // The legs are subscribed once the underlying has its price, through the service's worker, so
                // the prices are sent until the answer comes.
                for (DateTime until = DateTime.Now.AddSeconds(10); answer == null && DateTime.Now < until; replies.TryTake(out answer, 50))
                    foreach (var price in tenths)
                        start.Server.PushQuoteData(3, 1, new QuoteDataOption { Symbol = price.Key, ReferencePrice = price.Value * 1000000000L });

                // The answer pairs the option root with the chosen leg: |3 − 3.5| = 0.5 beats |7 −
                // 2| = 5, so C.110.
                Assert.Equal(Tuple.Create(root, root + ".C.110"), answer);
            }
            finally
            {
                start.Quotes.OnQuoteData -= widget;
                // The reply handler is removed, so later parity tests sharing the fixture do not
                // feed this collection.
                returned.Unsubscribe(reply);
            }
        }

        [Fact]
        public void AParityRequestForASymbolWithoutAnUnderlyingLeavesTheQuotesFlowing()
        {
            const string symbol = "TC.F.SIMQ.ES.202412";
            var received = new BlockingCollection<QuoteData>();
            Action<string, QuoteData> subscriber = (s, quote) => received.Add(quote);
            start.Quotes.OnQuoteData += subscriber;
            try
            {
                // The server knows no underlying of this option.
                Platforms().FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.QueryParityByRef).Publish(Tuple.Create("TC.O.SIMQ.NOU.202412.C.100"));

                // Each quote passes the parity requests' lock after it reached the subscribers.
                start.Quotes.SubSymbol(symbol);
                // The request above was published first, so this quote has to pass the parity
                // requests' lock.
                PushUntilReceived(symbol, 1, received);
                Push(symbol, 2);
                // A second quote reaching the subscriber shows quote delivery went on after the
                // request that had no underlying.
                Assert.Equal(2, Take(received).TradingPrice);
            }
            finally
            {
                start.Quotes.OnQuoteData -= subscriber;
                start.Quotes.UnSubSymbol(symbol);
            }
        }

        /// <summary>The event platforms the service talks on (other tests' starts may replace the service locator's).</summary>
        private Puzzle.Interfaces.Infrastructure.IEventPlatformFactory Platforms()
        {
            // The field is private and per instance, so GetValue takes the service object; a
            // rename of the field makes this line throw.
            return (Puzzle.Interfaces.Infrastructure.IEventPlatformFactory)start.Quotes.GetType().GetField("_eventPlatformFactory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(start.Quotes);
        }

        /// <summary>The server's instrument information of a symbol: its trading hours, its tick size and nothing else.</summary>
        private static void Seed(string symbol, string tradableTime, string tickSize = "")
        {
            // Every instrument key starts empty, so fields set by an earlier Seed of the same
            // symbol do not remain.
            var fields = new Dictionary<string, string>();
            foreach (string key in Util.InstrumentKeys) fields[key] = "";
            fields["TradableTime"] = tradableTime;
            fields["TickSize"] = tickSize;
            Util.SetInstrumentFields(symbol, fields);
        }
    }
}
