/*
 * Tests StrategyItem, one row of a strategy. Its comma-separated symbols and quantities are paired
 * by position into dict_SymbolQty, and its sliced flag is read from text. Its setters write the
 * row into its section of the file Common.file names, but only when that file exists. The file
 * test points the static Common.file at a temporary folder and puts it back afterwards.
 */
using System.IO;
using Client.Tests.I4Framework;
using StrategySetting;
using Xunit;

namespace Client.Tests.StrategySetting
{
    // The list view and its view model need WPF (the view model holds the view, so a quantity
    // change, which restarts its timers, cannot run here); the strategy row is tested here.
    [Collection("I4Framework")]
    public class StrategySettingTests
    {
        [Fact]
        public void AStrategyPairsItsSymbolsWithItsQuantitiesByPosition()
        {
            // As the asserts read them, the arguments are the section, name, symbols, quantities,
            // Qty, PriceType and the sliced flag as text.
            var item = new StrategyItem(null, "g1", "Spread", "A,B", "2,-3", 4, 1, "1");
            Assert.Equal(2, item.dict_SymbolQty["A"]);
            Assert.Equal(-3, item.dict_SymbolQty["B"]);
            Assert.Equal(4, item.Qty);
            Assert.Equal(1, item.PriceType);
            Assert.True(item.EnableSliced);

            // Unequal counts keep nothing; a bad quantity skips its symbol; only "1" slices.
            Assert.Empty(new StrategyItem(null, "g2", "x", "A,B", "2", 1, 0, "0").dict_SymbolQty);
            // The quantity x does not parse, so only B is kept, with 5; the text true is not the 1
            // that turns slicing on.
            var skipped = new StrategyItem(null, "g3", "x", "A,B", "x,5", 1, 0, "true");
            Assert.Equal(new[] { "B" }, skipped.dict_SymbolQty.Keys);
            Assert.False(skipped.EnableSliced);
        }

        [Fact]
        public void AnEditIsSavedOnlyIntoAnOrderStrategyFileThatExists()
        {
            string file = Common.file;
            using (var folder = new FrameworkTestFolder())
            {
                try
                {
                    Common.file = Path.Combine(folder.Root, "OrderStrategy.ini");
                    var item = new StrategyItem(null, "g1", "Spread", "A,B", "2,-3", 6, 0, "0");

                    // The file does not exist yet, so this edit must not create it.
                    item.PriceType = 4;
                    Assert.False(File.Exists(Common.file));

                    File.WriteAllText(Common.file, "[g1]\r\nName=Spread\r\nSymbol=A,B\r\nQty=2,-3\r\n");
                    // Once the file exists, setting one property writes the whole row. The asserts
                    // find the earlier PriceType 4 and the constructor's Qty 6 beside the new
                    // flag, and the hand-written Qty line unchanged.
                    item.EnableSliced = true;

                    Assert.Equal("6", global::TCoreAPI.Util.ReadString("g1", "SetQty", "", Common.file));
                    Assert.Equal("4", global::TCoreAPI.Util.ReadString("g1", "PriceType", "", Common.file));
                    Assert.Equal("1", global::TCoreAPI.Util.ReadString("g1", "Sliced", "", Common.file));
                    Assert.Equal("2,-3", global::TCoreAPI.Util.ReadString("g1", "Qty", "", Common.file));
                }
                finally
                {
                    // Common.file is static, so the path is put back even when an assert fails.
                    Common.file = file;
                }
            }
        }
    }
}
