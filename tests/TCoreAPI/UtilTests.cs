/*
 * Checks Util's instrument helpers against a symbol cache that is seeded once for the class.
 * Symbol text becomes product names, prices move between a scaled integer trade form and display
 * text, prices step on each tick grid, and a price change yields a tail and a colour code. Pushing
 * a symbol list raises the lookup-update message that registered views use to fill missing names,
 * and a temporary ini file is written and read back.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;
using Util = global::TCoreAPI.Util;

namespace Client.Tests.TCoreAPI
{
    // Util keeps instrument information in a static cache, so these cases run one after another.
    [Collection("TCoreAPI.Util")]
    public class UtilTests
    {
        /// <summary>
        /// A future, an option, a stock and a bond future whose prices show in 32nds, each seeded
        /// below with its own tick size.
        /// </summary>
        const string Future = "TC.F.CFFEX.IF.201909";
        const string Option = "TC.O.SSE.510050.202011.P.3.1";
        const string Stock = "TC.S.SSE.600000";
        const string Bond = "TC.F.CBOT.ZB.202412";

        /// <summary>
        /// Runs once before any case, so every test finds all four instruments already in the
        /// static cache.
        /// </summary>
        static UtilTests()
        {
            Seed(Future, "0.2", null);
            Seed(Option, "0.0001", null);
            Seed(Stock, "0.01", null);
            Seed(Bond, "0.03125", "32");
        }

        static void Seed(string symbol, string tick, string denominator)
        {
            // The server's answers for every field, as the quote client would give them.
            var fields = new Dictionary<string, string>();
            // Every key Util knows starts blank, so only the tick size and, when given, the
            // denominator carry values.
            foreach (var key in Util.InstrumentKeys) fields[key] = "";
            fields["TickSize"] = tick;
            if (denominator != null) fields["Denominator"] = denominator;
            // Stores the fields under the symbol in Util's static cache, where the price
            // conversions below find the tick size.
            Util.SetInstrumentFields(symbol, fields);
        }

        [Fact]
        public void SymbolCodesOfEachKindGiveTheirProductText()
        {
            // The leading TC, kind and exchange parts are dropped: "TC.F.CFFEX.IF.201909" gives
            // "IF.201909", and the option keeps all its trailing parts.
            Assert.Equal("IF.201909", Util.GetProductShowName(Future));
            Assert.Equal("510050.202011.P.3.1", Util.GetProductShowName(Option));
            Assert.Equal("600000", Util.GetProductShowName(Stock));
            // A spread symbol of kind F2 keeps both months joined by "^", and HOT is kept as it
            // stands.
            Assert.Equal("IF.201909^201912", Util.GetProductShowName("TC.F2.CFFEX.IF.201909^201912"));
            Assert.Equal("IF.HOT", Util.GetProductShowName("TC.F.CFFEX.IF.HOT"));
            Assert.Equal("CFFEX.IF.201909", Util.GetProductShowName2(Future));
            // The adjustment text is appended for the option only, and the future's name comes
            // back unchanged.
            Assert.Equal("510050.202011.P.3.1A", Util.GetProductShowNameWithSetPRIADJ(Option, "A"));
            Assert.Equal("IF.201909", Util.GetProductShowNameWithSetPRIADJ(Future, "A"));
            // The option prefix built from "0" must be the start of the option symbol.
            Assert.StartsWith(Util.get_TC_O("0"), Option);
        }

        [Fact]
        public void TextThatIsNoSymbolOrPriceGivesTheEmptyAnswers()
        {
            // Text without the TC dot layout, a symbol cut short before the product, and null all
            // give an empty name.
            Assert.Equal("", Util.GetProductShowName("IF1909"));
            Assert.Equal("", Util.GetProductShowName("TC.F.CFFEX"));
            Assert.Equal("", Util.GetProductShowName(null));
            // long.MinValue is the no-price value: a dash, empty text and a fraction with a
            // non-numeric numerator all parse to it, and it displays back as a dash.
            Assert.Equal(long.MinValue, Util.ConvertToTrade(Future, "-"));
            Assert.Equal(long.MinValue, Util.ConvertToTrade(Future, ""));
            Assert.Equal(long.MinValue, Util.ConvertToTrade(Bond, "98 x/32"));
            Assert.Equal("-", Util.ConvertToDisplay(Future, long.MinValue));
        }

        [Fact]
        public void PricesConvertBetweenTradeAndDisplayByTickSize()
        {
            // Trade values hold the price times 10^10, so 38502000000000 is 3850.2, shown with the
            // one decimal of the 0.2 tick.
            Assert.Equal("3850.2", Util.ConvertToDisplay(Future, 38502000000000));
            // 1234500000 is 0.12345, which comes out at the option's four decimals as 0.1235.
            Assert.Equal("0.1235", Util.ConvertToDisplay(Option, 1234500000));
            // The stock keeps two decimals, trailing zero included; the second form asks for three
            // and keeps 12.305.
            Assert.Equal("12.30", Util.ConvertToDisplay(Stock, 123000000000));
            Assert.Equal("12.305", Util.ConvertToDisplay2(Stock, 123050000000, true, 3));
            // With a denominator of 32 the bond shows whole part and 32nds: 98.5 is 98 16/32 and
            // 0.03125 is 0 1/32; false with one decimal gives 98.5 instead.
            Assert.Equal("98 16/32", Util.ConvertToDisplay(Bond, 985000000000));
            Assert.Equal("0 1/32", Util.ConvertToDisplay(Bond, 312500000));
            Assert.Equal("98.5", Util.ConvertToDisplay2(Bond, 985000000000, false, 1));
            // Without a tick size the price keeps only its significant decimals.
            Assert.Equal("1.5", Util.ConvertToDisplay("TC.F.X.UNKNOWN.202401", 15000000000));

            Assert.Equal(38502000000000, Util.ConvertToTrade(Future, "3850.2"));
            Assert.Equal(123000000000, Util.ConvertToTrade(Stock, "12.30"));
            // The comma in "1,234.5" is ignored, giving 12345000000000.
            Assert.Equal(12345000000000, Util.ConvertToTrade(Stock, "1,234.5"));
            Assert.Equal(985000000000, Util.ConvertToTrade(Bond, "98 16/32"));
            // The sign covers the whole fraction: -1 8/32 is -1.25, or -12500000000.
            Assert.Equal(-12500000000, Util.ConvertToTrade(Bond, "-1 8/32"));
        }

        [Fact]
        public void PricesStepByTicksOnTheTickGrid()
        {
            Assert.Equal(3850.4m, Util.GetPriceByTick(Future, 3850.2m, 1));
            // Three ticks down from 3850.2 subtract 0.6, giving 3849.6.
            Assert.Equal(3849.6m, Util.GetPriceByTick(Future, 3850.2m, -3));
            // Zero steps from the off-grid 3850.3 still land on the grid at 3850.2.
            Assert.Equal(3850.2m, Util.GetPriceByTick(Future, 3850.3m, 0));
            Assert.Equal(12.32m, Util.GetPriceByTick(Stock, 12.30m, 2));
            // The bond moves by one 32nd: 98.5 + 0.03125 = 98.53125.
            Assert.Equal(98.53125m, Util.GetPriceByTick(Bond, 98.5m, 1));
            Assert.Equal(0.2m, Util.GetPriceTickSize(Future, 3850m));
            // A one-tick spread gives a mid between ticks, 12.305; a two-tick spread lands on
            // 12.31, and a dash bid falls back to the third argument.
            Assert.Equal("12.305", Util.CalcMidPrice(Stock, "12.30", "12.31", "12.30"));
            Assert.Equal("12.31", Util.CalcMidPrice(Stock, "12.30", "12.32", "12.30"));
            Assert.Equal("12.30", Util.CalcMidPrice(Stock, "-", "12.32", "12.30"));
        }

        [Fact]
        public void PriceChangeGivesTheChangedTailAndItsColour()
        {
            string change = "";
            int color = 0;
            Util.GetPriceChangeStringAndColor("105.5", "106.0", ref change, ref color);
            // 105.5 and 106.0 first differ at the third character, so the tail "6.0" is returned
            // with colour 1 for a rise.
            Assert.Equal(("6.0", 1), (change, color));
            Util.GetPriceChangeStringAndColor("106.0", "99.5", ref change, ref color);
            // When the first character differs, the whole new price is the tail; a fall gives
            // colour 2, and an unchanged price gives -1.
            Assert.Equal(("99.5", 2), (change, color));
            Util.GetPriceChangeStringAndColor("99.5", "99.5", ref change, ref color);
            Assert.Equal(-1, color);
            Util.GetPriceChangeStringAndColor(null, "99.5", ref change, ref color);
            // A null old price resets both outputs to empty text and colour 0.
            Assert.Equal(("", 0), (change, color));
        }

        /// <summary>A position view as 031's write them: names the rows lack are filled on the update.</summary>
        private class ProductNameFiller
        {
            public string Symbol = "TC.F.SHFE.cu.202412", ProductName = "";

            public void OnFrameworkMessageEx(object sender, global::I4Framework.Define.MessageType MsgType, object MsgData, object Group)
            {
                // Only the lookup-update group is handled, and a name already set is never
                // overwritten.
                if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate" && ProductName == "") ProductName = Util.GetSymbolName(Symbol);
            }
        }

        [Fact]
        public void ANewSymbolListTellsTheAppsWhichFillTheProductNamesTheyLack()
        {
            var view = new ProductNameFiller();
            // The view must be registered before the push, since the name is filled while the
            // message is handled.
            global::I4Framework.Func.RegisterMessage(view, "TCoreAPI_OnSymbolLookupUpdate");
            try
            {
                // Each argument is symbol,name; the second pair names the view's symbol, so the
                // lookup yields "Copper 2412".
                global::TCoreAPI.APIManage.GetQuoteAPI().PushSymbols("TC.F.SHFE.cu.2024,Copper", view.Symbol + ",Copper 2412");
                Assert.Equal("Copper 2412", view.ProductName);
            }
            finally
            {
                global::I4Framework.Func.UnRegisterMessage(view, "TCoreAPI_OnSymbolLookupUpdate");
            }
        }

        [Fact]
        public void IniValuesAreWrittenAndReadBackByTheProfileRules()
        {
            // A fresh file each run, so the first read finds nothing and returns the default.
            string file = Path.Combine(Path.GetTempPath(), "tcoreapi-" + System.Guid.NewGuid() + ".ini");
            try
            {
                Assert.Equal("none", Util.ReadString("ACCOUNT", "CFFEX.F", "none", file));
                Assert.True(Util.WriteString("ACCOUNT", "CFFEX.F", "B1-001", file));
                Util.WriteString("ACCOUNT", "DCE.F", "\"B2-002\"", file, "utf-8");
                Util.WriteString("Layout", "main", "page1", file, "utf-8");
                // Section and key names match without regard to case: this write replaces B1-001,
                // and the key is listed afterwards in this lowercase spelling.
                Util.WriteString("account", "cffex.f", "B1-009", file);

                Assert.Equal("B1-009", Util.ReadString("ACCOUNT", "CFFEX.F", "", file, "utf-8", 1024));
                // The double quotes written around B2-002 are stripped on read.
                Assert.Equal("B2-002", Util.ReadValue("ACCOUNT", "DCE.F", file, ""));
                // A buffer size of 3 returns only "B1".
                Assert.Equal("B1", Util.ReadString("ACCOUNT", "CFFEX.F", "", file, "utf-8", 3));
                Assert.Equal(new[] { "ACCOUNT", "Layout" }, Util.ReadSections(file));
                Assert.Equal(new[] { "cffex.f", "DCE.F" }, Util.ReadKeys("ACCOUNT", file));
                Assert.Equal(new[] { "main=page1" }, Util.ReadKeyValuePairs("layout", file));

                // A null value removes the key, and a null key removes the whole Layout section.
                Util.WriteString("ACCOUNT", "DCE.F", null, file);
                Util.WriteString("Layout", null, null, file);
                Assert.Equal(new[] { "cffex.f" }, Util.ReadKeys("ACCOUNT", file));
                Assert.Equal(new[] { "ACCOUNT" }, Util.ReadSections(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
