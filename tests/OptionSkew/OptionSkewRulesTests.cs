using System;
using System.Collections.Generic;
using System.Linq;
using OptionSkew;
using Xunit;
using Util = global::TCoreAPI.Util;

namespace Client.Tests.OptionSkew
{
    // Util keeps instrument information in a static cache, shared with the TCoreAPI tests.
    [Collection("TCoreAPI.Util")]
    public class OptionSkewRulesTests
    {
        private static string Call(int strike) { return "TC.O.SSE.510050.202406.C." + strike; }
        private static string Put(int strike) { return "TC.O.SSE.510050.202406.P." + strike; }

        static OptionSkewRulesTests()
        {
            // Strikes 1 to 9; the 7 is price-adjusted (suffix "A").
            for (int strike = 1; strike <= 9; strike++)
            {
                foreach (string symbol in new[] { Call(strike), Put(strike) })
                {
                    var fields = Util.InstrumentKeys.ToDictionary(key => key, key => "");
                    fields["SetPRIADJ"] = strike == 7 ? "A" : "";
                    Util.SetInstrumentFields(symbol, fields);
                }
            }
        }

        [Fact]
        public void AStrikeIsTheNumberAfterTheCallOrPutMarkAndASavedSettingFallsBackToItsDefault()
        {
            Assert.Equal(2.5, Global.GetStrikePriceFromSymbol("TC.O.SSE.510050.202406.C.2.5"));
            Assert.Equal(105, Global.GetStrikePriceFromSymbol("TC.O.CME.ES.202406.P.105"));
            Assert.Throws<FormatException>(() => Global.GetStrikePriceFromSymbol("TC.F.CFFEX.IF.202406"));

            var setting = new Dictionary<string, string> { { "SkewCount", "6" } };
            Assert.Equal("6", Global.GetSafeMapData(setting, "SkewCount", "4"));
            Assert.Equal("4", Global.GetSafeMapData(setting, "OptionType", "4"));
        }

        [Fact]
        public void TheStrikeWalkTakesTheCountAboveAndFromTheMiddleDownAndAnAdjustedStrikeOnlyWhenShown()
        {
            List<string> calls = Enumerable.Range(1, 9).Select(Call).ToList();
            List<string> puts = Enumerable.Range(1, 9).Select(Put).ToList();

            // Price between 5 and 6: the middle (index 4, strike 5) is the first of the lower group.
            var symbols = new List<string>();
            Global.ProcessStrikeCountSymbol(ref symbols, calls, 4, false, 2, false);
            Assert.Equal(new[] { Call(6), Call(8), Call(5), Call(4) }, symbols);

            // Shown, the adjusted 7 is drawn but does not use up the count.
            symbols = new List<string>();
            Global.ProcessStrikeCountSymbol(ref symbols, calls, 4, false, 2, true);
            Assert.Equal(new[] { Call(6), Call(7), Call(8), Call(5), Call(4) }, symbols);

            // Price on 5, both sides: the put at the money, calls above, puts below.
            symbols = new List<string>();
            Global.ProcessStrikeCountSymbol(ref symbols, calls, puts, 4, true, 1, false);
            Assert.Equal(new[] { Put(5), Call(6), Put(4) }, symbols);
        }
    }
}
