/*
 * Drives the option chain's Greeks calculator view model through quote, instrument and Greeks
 * services it reads from OptionChainsModule's static properties. The test seeds instrument fields,
 * pushes quotes from the quote server until the calculator sends a request to the engine, then
 * publishes the engine's answer on GREEKS.RETURN. Requests reach the test through a blocking
 * queue, because the calculator sends them from the quote service's worker thread. Each step
 * checks the calculator's display strings and the fields of the next request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using CommonServiceLocator;
using Newtonsoft.Json.Linq;
using OptionChains;
using OptionChains.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using TCQuoteWrapperAPILib;
using Xunit;
using QuoteServiceStart = Client.Tests.TCoreQuoteService.QuoteServiceStart;
using Util = global::TCoreAPI.Util;

namespace Client.Tests.OptionChains
{
    /// <summary>
    /// The chain's Greeks calculator over the module's services: prices from the quote service
    /// (011 over the quote client stand-in, where the test plays the server), requests to the
    /// Greeks engine through the Greeks service (here one that keeps what it is handed), the
    /// engine's answer on the quote topic "GREEKS.RETURN".
    /// </summary>
    [Collection("I4Framework")]
    public class GreeksCalculatorTests : IClassFixture<QuoteServiceStart>
    {
        private const string Underlying = "TC.S.SIMO.ACME", Call = "TC.O.SIMO.ACME.202612.C.100", Put = "TC.O.SIMO.ACME.202612.P.100";

        /// <summary>
        /// Collects every request the calculator hands to the Greeks service; every other member
        /// throws, so a call to one of them fails the test.
        /// </summary>
        private sealed class EngineRequests : IGreeksService
        {
            public readonly BlockingCollection<JObject> Sent = new BlockingCollection<JObject>();
            /// <summary>
            /// The calculator passes its request as JSON text, which is parsed here for field
            /// checks.
            /// </summary>
            public void SetCustomGreekSetting(object jobj) => Sent.Add(JObject.Parse((string)jobj));
            public void InitializeVolatility() => throw new NotSupportedException();
            public void EditSpread(SpreadSetting obj) => throw new NotSupportedException();
            public IGreeksDataProvider GetGreeksDataProvider(decimal targetPrice, DateTime currentDate, int count, decimal interval) => throw new NotSupportedException();
        }

        private readonly QuoteServiceStart start;
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test starts with an empty
        /// queue.
        /// </summary>
        private readonly EngineRequests engine = new EngineRequests();

        public GreeksCalculatorTests(QuoteServiceStart start)
        {
            this.start = start;
            // The module keeps the services it resolved when it was initialized.
            typeof(OptionChainsModule).GetProperty("QuoteService").SetValue(null, start.Quotes);
            typeof(OptionChainsModule).GetProperty("SymbolInfoService").SetValue(null, start.Symbols);
            typeof(OptionChainsModule).GetProperty("GreeksService").SetValue(null, engine);
            typeof(OptionChainsModule).GetProperty("CommonLogs").SetValue(null, ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance());
        }

        [Fact]
        public void TheCalculatorAsksTheEngineForACallAndThenForItsPutWithThePricesQuotedAndTheInputsGiven()
        {
            // The options' Underlying field gives the calculator its target symbol, and TickSize
            // is the same for all three symbols.
            Seed(Underlying, null);
            Seed(Call, Underlying);
            Seed(Put, Underlying);
            // Expiry 30 days ahead makes strLeftDate "30", and the same yyyyMMdd text comes back
            // as the request's EndDate.
            string expiry = DateTime.Today.AddDays(30).ToString("yyyyMMdd");
            start.Server.PushExpirationDate(Call, expiry);
            start.Server.PushExpirationDate(Put, expiry);
            var calculator = new GreeksCalculatorWindowViewModel();
            // UnSetServiceEvents in the finally removes the handlers again, so nothing stays
            // attached to the shared quote service.
            calculator.SetServiceEvents();
            try
            {
                calculator.SetGreeksData(Call);
                Assert.Equal(new[] { Underlying, "100", "C", "30" }, new[] { calculator.strTargetSymbol, calculator.strStrikePrice, calculator.strCP, calculator.strLeftDate });

                // Once both prices are quoted, the engine is asked for the option's defaults.
                JObject request = QuoteUntilAsked(calculator, 1012500000000, 52500000000);
                Assert.Equal("DEFAULT", (string)request["RequestFunc"]);
                Assert.Equal(Underlying, (string)request["TargetSymbol"]);
                // Quoted prices are divided by 10^10: 1012500000000 gives 101.25 and 52500000000
                // gives 5.25. The 5.25 comes from the option's ReferencePrice, because its
                // TradingPrice is sent as long.MinValue.
                Assert.Equal(new object[] { "Calculator", Call, 101.25, 5.25, long.Parse(expiry) },
                    new object[] { (string)request["GreeksType"], (string)request["Symbol"], (double)request["TargetPrice"], (double)request["TradingPrice"], (long)request["EndDate"] });

                // The engine answers each calculator under its RequestID: delta scaled by 10^12,
                // the rest by 10^10; its rate and IV become the inputs.
                string requestID = (string)request["RequestID"];
                // Worked through: Delta 523400000000 / 10^12 = 0.5234, and Gamma 187620000 / 10^10
                // = 0.018762, shown as 0.0188; RF 0.05 shows five decimals, 0.05000.
                object answer = "{\"Delta\":523400000000,\"Gamma\":187620000,\"Theta\":-175730000,\"Vega\":3752400000,\"Rho\":5323250000,\"Theory\":52500000000,\"RF\":500000000,\"IV\":2000000000}";
                // Published under a different RequestID, this answer is ignored, so the Delta
                // still reads "--".
                start.Server.TopicPublish("GREEKS.RETURN", 0, "another calculator", ref answer);
                Assert.Equal("--", calculator.strDelta);
                start.Server.TopicPublish("GREEKS.RETURN", 0, requestID, ref answer);
                Assert.Equal(new[] { "0.5234", "0.0188", "-0.0176", "0.3752", "0.5323", "5.2500", "0.05000", "0.2000" },
                    new[] { calculator.strDelta, calculator.strGamma, calculator.strTheta, calculator.strVega, calculator.strRho, calculator.strTheory, calculator.strRate, calculator.strIV });

                calculator.strLeftDate = "10";
                // The follow-up request has no RequestFunc and keeps the RequestID; it takes IV
                // 0.2 and RF 0.05 from the answer and moves EndDate to today plus 10 days. The
                // results reset to "--".
                calculator.StartCalc();
                request = Take();
                Assert.Null(request["RequestFunc"]);
                Assert.Equal(new object[] { requestID, Call, 0.2, 0.05, long.Parse(DateTime.Today.AddDays(10).ToString("yyyyMMdd")) },
                    new object[] { (string)request["RequestID"], (string)request["Symbol"], (double)request["IV"], (double)request["RF"], (long)request["EndDate"] });
                Assert.Equal("--", calculator.strDelta);

                // The put (the window's other side) starts over with its own prices and the
                // inputs the user gives.
                calculator.SetGreeksData(Put);
                // Switching to the put clears the IV and rate inputs taken from the call's answer.
                Assert.Equal(new[] { "P", "", "" }, new[] { calculator.strCP, calculator.strIV, calculator.strRate });
                // 31000000000 / 10^10 gives the put's price of 3.1.
                Assert.Equal(Put, (string)QuoteUntilAsked(calculator, 1012500000000, 31000000000)["Symbol"]);
                calculator.strIV = "0.25";
                calculator.strRate = "0.01";
                calculator.StartCalc();
                request = Take();
                Assert.Equal(new object[] { Put, 101.25, 3.1, 0.25, 0.01 },
                    new object[] { (string)request["Symbol"], (double)request["TargetPrice"], (double)request["TradingPrice"], (double)request["IV"], (double)request["RF"] });
                // No request beyond those already checked is left in the queue.
                Assert.Equal(0, engine.Sent.Count);
            }
            finally
            {
                calculator.UnSetServiceEvents();
            }
        }

        /// <summary>The subscriptions reach the client on the service's worker: quotes are sent until the engine is asked.</summary>
        private JObject QuoteUntilAsked(GreeksCalculatorWindowViewModel calculator, long underlyingPrice, long optionPrice)
        {
            JObject request;
            // Quotes are pushed again every 50 ms for up to 10 s, since quotes pushed before the
            // subscription reaches the client are not delivered.
            DateTime until = DateTime.Now.AddSeconds(10);
            do
            {
                start.Server.PushQuoteData(1, 1, new QuoteDataStock { Symbol = Underlying, TradingPrice = underlyingPrice });
                start.Server.PushQuoteData(3, 1, new QuoteDataOption { Symbol = calculator.strSymbol, TradingPrice = long.MinValue, ReferencePrice = optionPrice });
            }
            while (!engine.Sent.TryTake(out request, 50) && DateTime.Now < until);
            // A timeout leaves request null and fails the test here.
            Assert.NotNull(request);
            return request;
        }

        private JObject Take()
        {
            Assert.True(engine.Sent.TryTake(out JObject request, 5000));
            return request;
        }

        /// <summary>The server's instrument information of a symbol: its underlying and tick size.</summary>
        private static void Seed(string symbol, string underlying)
        {
            var fields = new Dictionary<string, string>();
            // Every known instrument key is set to empty before the two fields are set, so no
            // field is left over from another symbol.
            foreach (string key in Util.InstrumentKeys) fields[key] = "";
            fields["Underlying"] = underlying ?? "";
            fields["TickSize"] = "0.01";
            Util.SetInstrumentFields(symbol, fields);
        }
    }
}
