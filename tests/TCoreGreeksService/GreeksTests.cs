using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Client.Tests.I4Framework;
using Master2;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using TCoreGreeksService;
using TCQuoteWrapperAPILib;
using Xunit;

namespace Client.Tests.TCoreGreeksService
{
    /// <summary>
    /// The workspace start with 021's module alone: the Greeks service it registers and the quote
    /// client that service holds, on which the tests play the server (the options' expiry dates).
    /// </summary>
    public sealed class GreeksServiceStart : IDisposable
    {
        private readonly FrameworkTestFolder folder = new FrameworkTestFolder();

        public GreeksServiceStart()
        {
            var start = new ServiceOnlyStart();
            start.Run();
            Greeks = start.Container.Resolve<IGreeksService>();
            Server = (TCQuoteAPIEx)typeof(GreeksService).GetField("GS_quoteAPIEx", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        public IGreeksService Greeks { get; }
        public TCQuoteAPIEx Server { get; }

        public void Dispose()
        {
            folder.Dispose();
        }

        private sealed class ServiceOnlyStart : WorkspaceBootstrapper
        {
            public ServiceOnlyStart() : base(null)
            {
            }

            protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
            {
                moduleCatalog.AddModule<TCoreGreeksServiceModule>();
            }
        }
    }

    /// <summary>
    /// 021 sends each query to the trading core's Greeks engine (a custom Greeks setting under the
    /// query's GreeksType), subscribes that type for the symbol and reads the scaled reply into rows
    /// keyed by their gap (in percent) from the target price. The engine stand-in prices them with
    /// Black-Scholes at no rate, worked out by hand for S = K, sigma = 20 %, T = 1 year:
    ///   d1 = sigma / 2 = 0.1, d2 = -0.1, N(0.1) = 0.539828
    ///   delta: call N(d1) = 0.5398, put N(d1) - 1 = -0.4602
    ///   theoretical price S (N(d1) - N(d2)) = S (2 N(0.1) - 1): 7.9656 for S = 100, 8.7621 for S = 110
    /// </summary>
    [Collection("I4Framework")]
    public class GreeksTests : IClassFixture<GreeksServiceStart>
    {
        private const string Call = "TC.O.SIMO.ACME.202712.C.100", Put = "TC.O.SIMO.ACME.202712.P.110";

        private readonly GreeksServiceStart start;

        public GreeksTests(GreeksServiceStart start)
        {
            this.start = start;
            string expiry = DateTime.Today.AddDays(365).ToString("yyyyMMdd");
            start.Server.PushExpirationDate(Call, expiry);
            start.Server.PushExpirationDate(Put, expiry);
        }

        [Fact]
        public void AQueryForACallAndAPutGivesRowsPricedFromTheInputsAroundTheTargetPrice()
        {
            var provider = start.Greeks.GetGreeksDataProvider(100, DateTime.Today, 1, 10);
            provider.AddQuery(Call, 0, 0.2, "call");
            provider.AddQuery(Put, 0, 0.2, "put");

            var results = provider.GetGreeksAndPnlAsync();

            var call = results[0].Single(r => (string)r.State == "call");
            var put = results[0].Single(r => (string)r.State == "put");
            Assert.Equal(new decimal[] { 0, 10, -10 }, call.Keys);
            Assert.Equal(new decimal[] { 100, 110, 90 }, call.Values.Select(r => r.UnderlyingPrice));
            Assert.Equal(0.5398m, call[0].Delta, 4);
            Assert.Equal(7.9656m, call[0].CurrentPNL, 4);
            Assert.Equal(-0.4602m, put[10].Delta, 4);
            Assert.Equal(8.7621m, put[10].CurrentPNL, 4);
            // the further in the money, the nearer delta comes to 1 (call) or -1 (put)
            Assert.True(0 < call[-10].Delta && call[-10].Delta < call[0].Delta && call[0].Delta < call[10].Delta && call[10].Delta < 1);
            Assert.True(-1 < put[-10].Delta && put[-10].Delta < put[0].Delta && put[0].Delta < put[10].Delta && put[10].Delta < 0);
            // at expiry only the value in the money is left: 20 for the put at 90
            Assert.Equal(new decimal[] { 10, 0, 20 }, put.Values.Select(r => r.ForwardPNL));
        }

        [Fact]
        public void AQueryTheEngineCannotPriceGivesNoRows()
        {
            // no volatility (a static skew passes -1), and an option whose expiry the server does not know
            var provider = start.Greeks.GetGreeksDataProvider(100, DateTime.Today, 1, 10);
            provider.AddQuery(Call, 0, -1, "no volatility");
            provider.AddQuery("TC.O.SIMO.ACME.202712.C.120", 0, 0.2, "no expiry");

            var results = provider.GetGreeksAndPnlAsync()[0];

            Assert.Equal(new object[] { "no volatility", "no expiry" }, results.Select(r => r.State));
            Assert.All(results, Assert.Empty);
        }

        [Fact]
        public void ClearingAProviderHandsItsQueriesGreeksTypesBackToThePool()
        {
            var provider = (GreeksDataProvider)start.Greeks.GetGreeksDataProvider(100, DateTime.Today, 1, 10);
            provider.AddQuery(Call, 0, 0.2, "call");
            var queries = (List<Tuple<string, PositionAnalyzerParameterData>>)typeof(GreeksDataProvider).GetField("queryList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider);
            string greeksType = queries[0].Item2.GreeksType;

            provider.Clear();

            var pool = (Dictionary<string, bool>)typeof(PositionAnalyzerParameterData).GetField("greeksTypePoolDictionary", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.False(pool[greeksType]);
        }
    }
}
