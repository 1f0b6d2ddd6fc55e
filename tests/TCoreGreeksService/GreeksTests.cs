using System;
using System.Threading;
using System.Threading.Tasks;
using Puzzle.Predefine.Domains;
using TCoreGreeksService;
using TCQuoteWrapperAPILib;
using Xunit;

namespace Client.Tests.TCoreGreeksService
{
    /// <summary>
    /// 021 computes no Greeks: the trading core's Greeks engine does, and 021 sends it the query
    /// (a custom Greeks setting under the query's GreeksType), subscribes that type for a symbol and
    /// reads the reply, whose values are scaled longs (delta by 10^12, the rest by 10^10). Here the
    /// engine's reply is pushed through the quote client stand-in, as the engine would send it.
    /// </summary>
    public class GreeksTests
    {
        // Black-Scholes worked out by hand for S = K = 100, r = 5 %, sigma = 20 %, T = 1 year:
        //   d1 = (ln(S/K) + (r + sigma^2/2) T) / (sigma sqrt T) = 0.07 / 0.2 = 0.35,  d2 = d1 - 0.2 = 0.15
        //   N(0.35) = 0.636831, N(0.15) = 0.559618, n(0.35) = 0.375240, K e^-rT = 95.122942
        //   call delta N(d1) = 0.636831                 put delta N(d1) - 1 = -0.363169
        //   gamma n(d1) / (S sigma sqrt T) = 0.375240 / 20 = 0.018762 (both)
        //   vega per 1 % S n(d1) sqrt T / 100 = 0.375240 (both)
        //   theta per day (-S n(d1) sigma / (2 sqrt T) -/+ r K e^-rT N(+/-d2)) / 365:
        //     call (-3.752403 - 2.661624) / 365 = -0.017573    put (-3.752403 + 2.094523) / 365 = -0.004542
        //   rho per 1 % (+/-) K T e^-rT N(+/-d2) / 100: call 0.532325, put -0.418905
        [Fact]
        public void AQueryGivesTheEnginesGreeksForACallAndAPutRowByRowAroundTheTargetPrice()
        {
            var call = Ask("TC.O.CME.ES.202512.C.100", 5, "call", g =>
            {
                Row(g, 0, 636831000000, 187620000, 3752400000, -175730000, 5323250000, 1000000000000);
                Row(g, 10, 700000000000, 180000000, 3700000000, -170000000, 5500000000, 1020000000000);
            }, out var parameters);
            var put = Ask("TC.O.CME.ES.202512.P.100", 0, "put", g =>
                Row(g, 0, -363169000000, 187620000, 3752400000, -45420000, -4189050000, 1000000000000), out _);

            Assert.Equal(new decimal[] { 0, 2 }, call.Keys);
            Assert.Equal(new[] { 0.636831m, 0.018762m, 0.375240m, -0.017573m, 0.532325m, 100m },
                new[] { call[0].Delta, call[0].Gamma, call[0].Vega, call[0].Theta, call[0].Rho, call[0].UnderlyingPrice });
            Assert.Equal(102m, call[2].UnderlyingPrice);
            Assert.Equal(new[] { -0.363169m, 0.018762m, 0.375240m, -0.004542m, -0.418905m, 100m },
                new[] { put[0].Delta, put[0].Gamma, put[0].Vega, put[0].Theta, put[0].Rho, put[0].UnderlyingPrice });
            Assert.Equal(new object[] { 5, "call", 0, "put" }, new object[] { call.Shock, call.State, put.Shock, put.State });
            Assert.Equal("TC.O.CME.ES.202512.P.100", put[0].Symbol);
            Assert.Equal("20250102", parameters.CurrentDate);
        }

        [Fact]
        public void AReplyWithoutAnUnderlyingPriceGivesNoRows()
        {
            var rows = Ask("TC.O.CME.ES.202512.C.100", 0, "no price", g => g.Values[1] = 1000000000000, out _);

            Assert.Empty(rows);
            Assert.Equal("no price", rows.State);
        }

        private static void Row(OptionGreeks g, int at, long delta, long gamma, long vega, long theta, long rho, long underlying)
        {
            g.Values[at + 1] = delta; g.Values[at + 2] = gamma; g.Values[at + 3] = vega;
            g.Values[at + 4] = theta; g.Values[at + 5] = rho; g.Values[at + 8] = underlying;
        }

        /// <summary>
        /// One query as GreeksDataProvider makes it; the engine answers the subscription for the
        /// query's GreeksType until the query returns.
        /// </summary>
        private static PositionAnalyzerDataCollection Ask(string symbol, int shock, object state, Action<OptionGreeks> fill, out PositionAnalyzerParameterData parameters)
        {
            var quoteAPI = new TCQuoteAPIEx();
            parameters = new PositionAnalyzerParameterData(new TCQuoteAdvAPILib.QuoteAdvAPI(), quoteAPI)
            {
                ChgIV = shock, IV = 0.2, TargetPrice = 100, Count = 5, Interval = 2,
            };
            parameters.CurrentDate = parameters.GetDate(new DateTime(2025, 1, 2));
            parameters.SetState(state);
            parameters.Initialized();

            var reply = new OptionGreeks { Symbol = symbol, GreeksType = parameters.GreeksType };
            fill(reply);
            var answered = new CancellationTokenSource();
            var engine = Task.Run(() =>
            {
                while (!answered.IsCancellationRequested)
                {
                    quoteAPI.PushQuoteData(3, (int)ENUM_StorageDataType.SDT_API_WARP_GREEKS_DATA, reply);
                    Thread.Sleep(5);
                }
            });
            try
            {
                return parameters.GetGreeks(symbol);
            }
            finally
            {
                answered.Cancel();
                engine.Wait();
                parameters.Dispose();
            }
        }
    }
}
