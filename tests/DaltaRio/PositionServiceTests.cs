/*
 * A shared fixture starts a workspace with only the quote-service and DaltaRio modules, connects
 * the default order service, and reaches that service's private trade API object by reflection.
 * The tests act as the trade server through that object. They seed instrument fields through Util
 * and read DaltaRio's private position store and lock by reflection. The test folder is created in
 * a field initializer, which runs before the constructor body, so Prop's paths point into it
 * before the bootstrapper runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Client.Tests.I4Framework;
using DaltaRio;
using Master2;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.PositionService;
using TCTradeWrapperAPILib;
using Xunit;
using Util = global::TCoreAPI.Util;

namespace Client.Tests.DaltaRio
{
    /// <summary>
    /// The workspace start with 011's and 028's modules: the position service the module registers,
    /// over the order service the start registers, connected as the host connects it. The tests
    /// play the trade server on that order service's trade client.
    /// </summary>
    public sealed class PositionServiceStart : IDisposable
    {
        private readonly FrameworkTestFolder folder = new FrameworkTestFolder();

        public PositionServiceStart()
        {
            var start = new ServiceOnlyStart();
            start.Run();
            Container = start.Container;
            // The cast to the concrete DaltaRio type gives access to the conversion methods and
            // private fields the tests use; it throws InvalidCastException if the container
            // registers another type.
            Positions = (global::DaltaRio.DaltaRio)Container.Resolve<IPositionService>();
            Orders = Container.Resolve<IOrderServiceFactory>().FetchOrderService();

            // The system-ready message is sent as the host sends it. The wait then polls the
            // private _isConnected flag for up to 10 000 ms and fails the whole fixture with "not
            // connected".
            global::I4Framework.Func.SendMessage(this, global::I4Framework.Define.MessageType.Framework, null, "I4_SystemReady");
            Type service = typeof(global::TCoreOrderService.TCoreOrderService);
            Assert.True(SpinWait.SpinUntil(() => (bool)service.GetField("_isConnected", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Orders), 10000), "not connected");
            // Every server-side push in the tests goes through this trade API object.
            Server = (CTCTradeAPIEx)service.GetField("_tradeApi", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Orders);
        }

        public IContainerProvider Container { get; }
        public global::DaltaRio.DaltaRio Positions { get; }
        public IOrderService Orders { get; }
        public CTCTradeAPIEx Server { get; }

        /// <summary>
        /// Only the temporary folder is removed; the container and the connection are left running.
        /// </summary>
        public void Dispose()
        {
            folder.Dispose();
        }

        private sealed class ServiceOnlyStart : WorkspaceBootstrapper
        {
            public ServiceOnlyStart() : base(null)
            {
            }

            /// <summary>
            /// Only these two modules are listed, so the only services present are the ones they
            /// register plus what the bootstrapper registers itself.
            /// </summary>
            protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
            {
                moduleCatalog.AddModule<global::TCoreQuoteService.TCoreQuoteServiceModule>();
                moduleCatalog.AddModule<DaltaRioModule>();
            }
        }
    }

    /// <summary>
    /// This class is in the same collection as the other I4Framework tests, so it never runs
    /// alongside them while Prop and Func static state changes.
    /// </summary>
    [Collection("I4Framework")]
    public class PositionServiceTests : IClassFixture<PositionServiceStart>
    {
        private readonly PositionServiceStart start;

        public PositionServiceTests(PositionServiceStart start)
        {
            this.start = start;
        }

        [Fact]
        public void TheModuleRegistersTheFactorysDefaultServiceAndTheFactoryKeepsOneServicePerChannel()
        {
            var factory = new DaltaRioFactory();

            // The default name resolves to the instance the module registered in the container.
            Assert.Same(start.Positions, factory.FetchPositionService());
            Assert.Same(start.Positions, new DaltaRioFactory().FetchPositionService(PuzzleConstant.OrderServiceName_Default));
            IPositionService desk = factory.FetchPositionService("desk");
            // A second factory returns the same "desk" service, so the per-channel cache is not
            // held by one factory instance.
            Assert.Same(desk, new DaltaRioFactory().FetchPositionService("desk"));
            Assert.NotSame(desk, factory.FetchPositionService("other"));
            Assert.NotSame(start.Positions, desk);
        }

        [Fact]
        public void ScaledValuesReadAsDecimalsAndAsTextByTheSymbolsTickSize()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // With the invariant culture the group separator is "," and the decimal point is ".";
            // the finally block restores the caller's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // The stored values are scaled by 10^10, for example 12345000000000 / 10^10 =
                // 1234.5. A 0.01 tick has two decimals, so that value shows as "1,234.50".
                Seed("TC.F.SIMP.CENT.202406", "0.01");
                Seed("TC.F.SIMP.QUART.202406", "0.25");
                Seed("TC.F.SIMP.MARGIN.202406", "0.01");

                // No value is shown as "-".
                Assert.Equal("-", start.Positions.TCoreConvertToDisplay("TC.F.SIMP.CENT.202406", long.MinValue, -1));
                // Digit -1: as many decimals as the tick size has, with group separators; the
                // symbol's information is asked again while it names no future.
                Assert.Equal("1,234.50", start.Positions.TCoreConvertToDisplay("TC.F.SIMP.CENT.202406", 12345000000000L, -1));
                // The repeated call must give the same text on the second lookup.
                Assert.Equal("1,234.50", start.Positions.TCoreConvertToDisplay("TC.F.SIMP.CENT.202406", 12345000000000L, -1));
                // The decimal value, and the tick size's decimals handed back.
                Assert.Equal(1234.5m, start.Positions.TCoreConvertToDecimal("TC.F.SIMP.QUART.202406", 12345000000000L, out int digit));
                Assert.Equal(2, digit);

                // Digit -3 follows the margin setting: whole numbers when the launcher's "margin as
                // integer" box is ticked ("1").
                global::I4Framework.Func.SetAppGlobalPermanentData("MarginIsInteger", "1");
                // The setting service is cleared after each change of MarginIsInteger so that the
                // new value is read again.
                start.Container.Resolve<IGobalSetting>().ClearMarginIsIntegerType();
                // The margin display rounds 1234.5 to the whole number "1,235".
                Assert.Equal("1,235", start.Positions.TCoreConvertToDisplay("TC.F.SIMP.MARGIN.202406", 12345000000000L, -3));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                // The setting is put back to "-1" and cleared again, so later tests do not see
                // whole-number margins.
                global::I4Framework.Func.SetAppGlobalPermanentData("MarginIsInteger", "-1");
                start.Container.Resolve<IGobalSetting>().ClearMarginIsIntegerType();
            }
        }

        [Fact]
        public void AFractionalSymbolReadAsADecimalFirstIsStillShownAsAFraction()
        {
            var fields = new Dictionary<string, string>();
            // Every instrument key is blanked first, so only TickSize and Denominator carry
            // values.
            foreach (string key in Util.InstrumentKeys) fields[key] = "";
            fields["TickSize"] = "0.03125";
            fields["Denominator"] = "32";
            Util.SetInstrumentFields("TC.F.SIMP.BOND.202406", fields);

            // 985000000000 / 10^10 = 98.5; with a 1/32 tick, .5 is 16/32, hence "98 16/32".
            Assert.Equal(98.5m, start.Positions.TCoreConvertToDecimal("TC.F.SIMP.BOND.202406", 985000000000L));
            Assert.Equal("98 16/32", start.Positions.TCoreConvertToDisplay("TC.F.SIMP.BOND.202406", 985000000000L));
        }

        [Fact]
        public void ThePositionsTheOrderServiceReportsAreKeptPerAccountAndAQueryBringsBackOnlyThatAccounts()
        {
            var answers = new BlockingCollection<Tuple<Position, string>>();
            Action<Position, string, bool> listener = (position, txid, isLast) => answers.Add(Tuple.Create(position, txid));
            // The listener collects every position answer with its TxID. It is removed in the
            // finally block so other tests do not feed this collection.
            start.Orders.OnGrpAcctPosition += listener;
            try
            {
                // The server reports one group-account position of each account.
                ReportGroupPosition("A1", "TC.F.SIMP.ONE.202406");
                ReportGroupPosition("A2", "TC.F.SIMP.TWO.202406");

                // The service's store, read under its lock.
                var kept = (Dictionary<string, Dictionary<string, Position>>)Field("_grpacctpositions");
                var keptLock = (ReaderWriterLock)Field("_PositionLock");
                Func<string, string[]> symbolsOf = account =>
                {
                    // -1 waits without a timeout for the reader lock; the lock is always released
                    // in the finally block.
                    keptLock.AcquireReaderLock(-1);
                    try
                    {
                        return kept.TryGetValue(account, out var positions) ? positions.Values.Select(p => p.Symbol).ToArray() : new string[0];
                    }
                    finally
                    {
                        keptLock.ReleaseReaderLock();
                    }
                };
                // The store may fill after ReportGroupPosition returns, so it is polled for up to
                // 10 s before its contents are checked.
                Assert.True(SpinWait.SpinUntil(() => symbolsOf("(SIMP)B7-A1").Length > 0 && symbolsOf("(SIMP)B7-A2").Length > 0, 10000), "not kept");
                Assert.Equal(new[] { "TC.F.SIMP.ONE.202406" }, symbolsOf("(SIMP)B7-A1"));
                Assert.Equal(new[] { "TC.F.SIMP.TWO.202406" }, symbolsOf("(SIMP)B7-A2"));

                // A query of one account goes to the order service, whose answer carries the
                // query's TxID and that account's position only.
                start.Positions.QueryGrpAcctPositionTrack("SIMP", "B7", "A1", null, "track-1");
                Tuple<Position, string> answer;
                // Answers that carry other TxIDs are skipped until the one tagged "track-1"
                // arrives.
                do
                {
                    Assert.True(answers.TryTake(out answer, 10000), "no answer");
                }
                while (answer.Item2 != "track-1");
                Assert.Equal("A1", answer.Item1.AccountID);
                Assert.Equal("TC.F.SIMP.ONE.202406", answer.Item1.Symbol);
                // After a 300 ms pause, no second "track-1" answer may be waiting, which shows
                // that A2's position was not sent for the A1 query.
                Thread.Sleep(300);
                Assert.DoesNotContain(answers.ToArray(), a => a.Item2 == "track-1");
            }
            finally
            {
                start.Orders.OnGrpAcctPosition -= listener;
            }
        }

        /// <summary>
        /// A group-account position update (data type 0x21) from the trade server. The order
        /// service's dispatcher of account updates (TradeAPI_OnAccountUpdate) names WPF types in its
        /// body, which Mono cannot compile, so the update is handed to OnGrpAcctPositionUpdate as
        /// that dispatcher does.
        /// </summary>
        private void ReportGroupPosition(string account, string symbol)
        {
            // This reaches the private delegate field behind OnAccountUpdate.
            FieldInfo handlers = typeof(CTCTradeAPIEx).GetField("OnAccountUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
            object dispatcher = handlers.GetValue(start.Server);
            // The field is nulled so PushAccountData stores the position without invoking the
            // dispatcher. The finally block puts the dispatcher back for later tests.
            handlers.SetValue(start.Server, null);
            try
            {
                start.Server.PushAccountData(0x21, "B7-" + account, new ADIPosition { BrokerID = "B7", Account = account, Exchange = "SIMP", Symbol = symbol, SecurityType = "F" });
            }
            finally
            {
                handlers.SetValue(start.Server, dispatcher);
            }
            ((global::TCoreOrderService.TCoreOrderService)start.Orders).OnGrpAcctPositionUpdate(0x21, "B7-" + account, 1);
        }

        private object Field(string name)
        {
            // GetField returns null for an unknown name, so a misspelt field name fails here with
            // NullReferenceException.
            return typeof(global::DaltaRio.DaltaRio).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(start.Positions);
        }

        /// <summary>The server's instrument information of a symbol: its tick size and nothing else.</summary>
        private static void Seed(string symbol, string tickSize)
        {
            var fields = new Dictionary<string, string>();
            foreach (string key in Util.InstrumentKeys) fields[key] = "";
            fields["TickSize"] = tickSize;
            Util.SetInstrumentFields(symbol, fields);
        }
    }
}
