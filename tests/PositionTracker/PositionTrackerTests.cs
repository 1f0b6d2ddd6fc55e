/*
 * Tests PositionTrackerModule's static symbol lookups and the Worker that runs its update passes.
 * Each lookup test installs a fake symbol service on the module's static SymbolInfoService
 * property through UseService, which clears it again on dispose. The tests also seed a future's
 * underlying fields into TCoreAPI's Util and push expiration dates into the quote API. Assertions
 * then read the module's static maps directly. The collection attribute keeps these tests from
 * running in parallel with others in the same xUnit collection. Each test uses its own class codes
 * and symbols, which keeps the entries in the shared static maps apart.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PositionTracker;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Xunit;
using Util = global::TCoreAPI.Util;

namespace Client.Tests.PositionTracker
{
    /// <summary>
    /// The tracker's symbol lookups (its module's static helpers, over the symbol service the
    /// module resolves and the quote server's instrument information) and its update worker.
    /// The views and view model hold WPF types: their jobs are followed through the code.
    /// </summary>
    [Collection("I4Framework")]
    public class PositionTrackerTests
    {
        [Fact]
        public void AnExpirationDateIsAskedOfTheSymbolServiceOnceAndKept()
        {
            var service = new FakeSymbolInfoService();
            // Two dates are queued; a second query to the service would return 20991231.
            service.ExpirationDates.Enqueue("20240619");
            service.ExpirationDates.Enqueue("20991231");
            using (UseService(service))
            {
                Assert.Equal("20240619", PositionTrackerModule.GetExpirationDate("TC.F.SIMT.EXP.202406"));
                Assert.Equal("20240619", PositionTrackerModule.GetExpirationDate("TC.F.SIMT.EXP.202406"));
                // One date is left in the queue, so the service was asked only once and the second
                // answer came from the module's kept value.
                Assert.Equal(1, service.ExpirationDates.Count);
            }
        }

        [Fact]
        public void AClassTypesMonthsFillTheMapsOnceWithTheUnderlyingCutToFourPartsAndOnlyFullDates()
        {
            const string june = "TC.F.SIMT.AB.202406", september = "TC.F.SIMT.AB.202409";
            var classType = new ClassTypeInfo();
            classType.MonthList.AddRange(new[] { "202406", "202409" });
            classType.SymbolInfoHashSet.Add(new FutureSymbolInfo { Symbol = june });
            classType.SymbolInfoHashSet.Add(new FutureSymbolInfo { Symbol = september });
            var service = new FakeSymbolInfoService();
            // The fake joins exchange, class code and symbol type with dots, so this entry answers
            // a request for SIMT, AB and Futures.
            service.ClassTypes["SIMT.AB.Futures"] = classType;
            // Seed sets the underlying fields of each future.
            Seed(june, "TC.F.SIMT.AB.202406", "TC.F.SIMT.AB.202406");
            Seed(september, "TC.F.SIMT.AB.202409", "TC.F.SIMT.AB.202409");
            // The quote server's expiration dates: a full one, and one too short to keep.
            global::TCoreAPI.APIManage.GetQuoteAPI().PushExpirationDate(june, "20240619");
            // "2024091" has seven characters, one short of yyyyMMdd, and is expected to be left
            // out of the map.
            global::TCoreAPI.APIManage.GetQuoteAPI().PushExpirationDate(september, "2024091");

            using (UseService(service))
            {
                List<string> months = PositionTrackerModule.getSymbolMonthList("SIMT.AB");

                // The class type's own month list comes back, the same instance and not a copy.
                Assert.Same(classType.MonthList, months);
                // The underlying "TC.F.SIMT.AB.202406" is cut to its first four dot parts,
                // "TC.F.SIMT.AB".
                Assert.Equal("TC.F.SIMT.AB", PositionTrackerModule._mapUnderlying["SIMT.AB"]);
                Assert.Equal("SIMT.AB", PositionTrackerModule._mapFutToClassType[june]);
                Assert.Equal("SIMT.AB", PositionTrackerModule._mapFutToClassType[september]);
                // Expiration dates are keyed by class code plus month.
                Assert.Equal("20240619", PositionTrackerModule._mapExpirationDate["SIMT.AB.202406"]);
                Assert.False(PositionTrackerModule._mapExpirationDate.ContainsKey("SIMT.AB.202409"));

                // A second call reads the months again but leaves the maps as they are.
                int kept = PositionTrackerModule._mapFutToClassType.Count;
                Assert.Same(classType.MonthList, PositionTrackerModule.getSymbolMonthList("SIMT.AB"));
                Assert.Equal(kept, PositionTrackerModule._mapFutToClassType.Count);

                // A class type the service does not know has no months.
                Assert.Empty(PositionTrackerModule.getSymbolMonthList("SIMT.NONE"));
                Assert.False(PositionTrackerModule._mapUnderlying.ContainsKey("SIMT.NONE"));
            }
        }

        [Fact]
        public void AClassTypeWhoseFirstSymbolIsALaterMonthStillGivesItsMonths()
        {
            const string june = "TC.F.SIMT.CD.202406", september = "TC.F.SIMT.CD.202409";
            var classType = new ClassTypeInfo();
            classType.MonthList.AddRange(new[] { "202406", "202409" });
            // The set lists September before June.
            classType.SymbolInfoHashSet.Add(new FutureSymbolInfo { Symbol = september });
            classType.SymbolInfoHashSet.Add(new FutureSymbolInfo { Symbol = june });
            var service = new FakeSymbolInfoService();
            service.ClassTypes["SIMT.CD.Futures"] = classType;
            // Both underlyings are the future itself.
            Seed(june, june, june);
            Seed(september, september, september);

            using (UseService(service))
            {
                Assert.Same(classType.MonthList, PositionTrackerModule.getSymbolMonthList("SIMT.CD"));
                // September is still mapped to its class even though it comes first in the set.
                Assert.Equal("SIMT.CD", PositionTrackerModule._mapFutToClassType[september]);
            }
        }

        [Fact]
        public void TheWorkerRunsOnePassOnStartOneMoreOnEachResumeAndNoneAfterStop()
        {
            // The pass action may run off the test thread, so it counts with Interlocked.
            int passes = 0;
            var worker = new Worker();

            worker.Start(() => Interlocked.Increment(ref passes));
            Assert.True(SpinWait.SpinUntil(() => passes == 1, 5000));
            // A one-second pause shows that Start runs a single pass and does not loop.
            Thread.Sleep(1000);
            Assert.Equal(1, passes);

            worker.Resume();
            Assert.True(SpinWait.SpinUntil(() => passes == 2, 5000));

            // After Stop, a Resume triggers no pass.
            worker.Stop();
            worker.Resume();
            Thread.Sleep(1000);
            Assert.Equal(2, passes);
        }

        /// <summary>The module's symbol service for one test.</summary>
        private static IDisposable UseService(ISymbolInfoService service)
        {
            // The module's static service property is set through reflection.
            var property = typeof(PositionTrackerModule).GetProperty(nameof(PositionTrackerModule.SymbolInfoService));
            property.SetValue(null, service);
            // Disposing sets the property back to null, so the next test starts with no service.
            return new Restore(() => property.SetValue(null, null));
        }

        /// <summary>The quote server's instrument information of a future: its underlyings.</summary>
        private static void Seed(string symbol, string underlying, string underlyingF)
        {
            var fields = new Dictionary<string, string>();
            // Every key in Util.InstrumentKeys is filled with "" first so the field set is
            // complete, then the two underlying fields are overwritten.
            foreach (string key in Util.InstrumentKeys) fields[key] = "";
            fields["Underlying"] = underlying;
            fields["Underlying_F"] = underlyingF;
            Util.SetInstrumentFields(symbol, fields);
        }

        private sealed class Restore : IDisposable
        {
            private readonly Action action;

            public Restore(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                action();
            }
        }

        /// <summary>A symbol service answering class types and expiration dates only.</summary>
        private sealed class FakeSymbolInfoService : ISymbolInfoService
        {
            /// <summary>
            /// Keyed by "exchange.code.symbolType".
            /// </summary>
            public readonly Dictionary<string, ClassTypeInfo> ClassTypes = new Dictionary<string, ClassTypeInfo>();
            public readonly Queue<string> ExpirationDates = new Queue<string>();

            public ClassTypeInfo GetClassTypeInfo(string exchangeCode, string classTypeInfoCode, string symbolType)
            {
                return ClassTypes.TryGetValue(exchangeCode + "." + classTypeInfoCode + "." + symbolType, out var found) ? found : null;
            }

            /// <summary>
            /// Each call takes the next queued date; an empty queue makes Dequeue throw
            /// InvalidOperationException.
            /// </summary>
            public string GetExpirationDate(string symbol) => ExpirationDates.Dequeue();

            /// <summary>
            /// Handlers added to these events are ignored, and the service always reports itself
            /// ready.
            /// </summary>
            public event Action ServiceReady { add { } remove { } }
            public event Action SymbolInfoUpdate { add { } remove { } }
            public bool IsSymbolInfoServiceReady => true;
            /// <summary>
            /// The remaining members throw NotSupportedException, so a test fails at once if the
            /// module calls them.
            /// </summary>
            public List<ExchangeInfo> GetAllExchangeInfos() => throw new NotSupportedException();
            public List<ExchangeInfo> GetExchangeInfos(SymbolType symbolType) => throw new NotSupportedException();
            public List<ClassTypeInfo> GetAllClassInfos() => throw new NotSupportedException();
            public List<ClassTypeInfo> GetClassInfos(SymbolType symbolType) => throw new NotSupportedException();
            public DateTime GetExpirationDateByDateTime(string symbol) => throw new NotSupportedException();
            public string GetUnderlying(string symbol) => throw new NotSupportedException();
            public string GetUnderlyingF(string symbol) => throw new NotSupportedException();
            public SymbolLookupStruct SymbolLookup(int pageIndex, int getCount, string filterString) => throw new NotSupportedException();
            public SymbolInfoBase GetSymbolInfo(string symbol) => throw new NotSupportedException();
            public decimal GetFactor(string symbol) => throw new NotSupportedException();
            public decimal GetTickSize(string symbol) => throw new NotSupportedException();
            public string GetADJ(string symbol) => throw new NotSupportedException();
            public bool IsHot(SymbolInfoBase symbolInfoBase) => throw new NotSupportedException();
        }
    }
}
