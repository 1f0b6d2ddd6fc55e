/*
 * Tests the rules the symbol pickers lay out by, without WPF. Strikes sort by numeric value, a
 * month is shown without its century and starred when hot, and a strategy leg's quantity steps by
 * 100 for stocks or 1 for futures, falling back to the step when set to zero.
 */
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using Xunit;

namespace Client.Tests.SymbolPicker
{
    // The pickers' views and view models need WPF (collection synchronization); the rules they
    // lay their grids and basket out by are tested here.
    public class SymbolPickerTests
    {
        [Fact]
        public void TheOptionGridsStrikesRunByValueNotByText()
        {
            var strikes = new List<StrikeItem> { new StrikeItem("10"), new StrikeItem("9.5"), new StrikeItem("100"), new StrikeItem("2.25") };

            // As the option grid sorts them.
            strikes.Sort((x, y) => x.Compare(x, y));

            // Sorting by text would put "10" and "100" before "2.25" and "9.5".
            Assert.Equal(new[] { "2.25", "9.5", "10", "100" }, strikes.Select(s => s.StrikeString));
        }

        [Fact]
        public void AMonthShowsWithoutItsCenturyAndStarredWhenHot()
        {
            Assert.Equal("2406", new Month2DArrayViewItemModel { Month = "202406" }.Display);
            Assert.Equal("2406*", new Month2DArrayViewItemModel { Month = "202406", IsHot = true }.Display);
        }

        [Fact]
        public void AStockLegStepsByAHundredAndAZeroQuantityFallsBackToTheStep()
        {
            var stock = new StrategyItem(new StockSymbolInfo { Symbol = "TC.S.SSE.600000" });
            Assert.Equal(100, stock.Qty);
            Assert.Equal(100, stock.QtyIncrement);
            stock.Qty = 300;
            // Zero does not keep the previous 300; it falls back to the step, 100.
            stock.Qty = 0;
            Assert.Equal(100, stock.Qty);

            var future = new StrategyItem(new FutureSymbolInfo { Symbol = "TC.F.CFFEX.IF.202406" });
            Assert.Equal(1, future.Qty);
            Assert.Equal(1, future.QtyIncrement);
            // A negative quantity is kept as it is; only zero falls back.
            future.Qty = -2;
            Assert.Equal(-2, future.Qty);
            future.Qty = 0;
            Assert.Equal(1, future.Qty);
        }
    }
}
