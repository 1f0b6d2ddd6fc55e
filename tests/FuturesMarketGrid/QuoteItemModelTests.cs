/*
 * Tests a futures board row, QuoteItemModel. UpdateQuote compares each last-price string with the
 * previous one, marks the changed tail and colours it by direction, and shows long.MinValue values
 * as a dash. UpdatePosition keeps one quantity per key for the row's own symbol and sums them, on
 * the level-0 row only.
 */
using System;
using FuturesMarketGrid.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Xunit;

namespace Client.Tests.FuturesMarketGrid
{
    // The board's view and view model are WPF (collection synchronisation, the grid); its rows,
    // which the view model feeds with every quote and position, run here.
    public class QuoteItemModelTests
    {
        /// <summary>
        /// Prices travel as longs scaled by 10^10, so "3521.0" becomes 35210000000000.
        /// </summary>
        private const long Scale = 10000000000L;

        private static QuoteItemModel Row(int level)
        {
            var symbol = new FutureSymbolInfo
            {
                Symbol = "TC.F.SHFE.rb.202405",
                ContractID = "rb2405",
                ClassTypeInfo = new ClassTypeInfo { Name = "rb" }
            };
            // Level 0 is the main row, and level 1 plays the depth row in the position test.
            return new QuoteItemModel(level, symbol, null);
        }

        private static QuoteData Quote(string price, long volume = 10)
        {
            // Open interest is always long.MinValue here, so the row shows it as a dash.
            return new QuoteData("TC.F.SHFE.rb.202405", SymbolType.Futures)
            {
                TradingPrice = (long)(decimal.Parse(price) * Scale),
                TradingPriceString = price,
                TradeVolume = volume,
                OpenInterest = long.MinValue
            };
        }

        [Fact]
        public void AQuoteMarksTheChangedTailOfTheLastPriceInTheTicksColourAndShowsMissingValuesAsADash()
        {
            var row = Row(0);

            row.UpdateQuote(Quote("3519.0"));
            // The first quote has no earlier price to compare with, so nothing is marked.
            Assert.Null(row.Last_Change);

            row.UpdateQuote(Quote("3521.0"));
            // 3519.0 to 3521.0 keeps the length and first differs at "1" versus "2", so "21.0" is
            // marked, and a rise gives 1.
            Assert.Equal("21.0", row.Last_Change);
            Assert.Equal(1, row.ColorTrade2);

            row.UpdateQuote(Quote("3520.0", long.MinValue));
            // 3521.0 to 3520.0 first differs at the last digit before the point, so "0.0" is
            // marked and a fall gives 2. The long.MinValue volume shows as a dash.
            Assert.Equal("0.0", row.Last_Change);
            Assert.Equal(2, row.ColorTrade2);
            Assert.Equal("-", row.TotalVolume);
            Assert.Equal("-", row.OpenInterest);

            // A move to a price of another length marks the whole price.
            row.UpdateQuote(Quote("998.0"));
            // Here 3520.0 has six characters and 998.0 has five.
            Assert.Equal("998.0", row.Last_Change);
        }

        [Fact]
        public void PositionsAreSummedAcrossKeysOnTheMainRowOnlyAndAFlatPositionShowsEmpty()
        {
            var main = Row(0);
            var depth = Row(1);
            foreach (var row in new[] { main, depth })
            {
                row.UpdatePosition(new Position { Key = "A", Symbol = "TC.F.SHFE.rb.202405", Quantity = 3 });
                row.UpdatePosition(new Position { Key = "B", Symbol = "TC.F.SHFE.rb.202405", Quantity = -1 });
                row.UpdatePosition(new Position { Key = "A", Symbol = "TC.F.SHFE.rb.202409", Quantity = 7 });
            }

            // Keys A (3) and B (-1) on rb.202405 sum to 2, and A's 7 on rb.202409 is another
            // symbol and is ignored. The level-1 row stays 0.
            Assert.Equal(2, main.Position);
            Assert.Equal("2", main.PositionString);
            Assert.Equal(0, depth.Position);

            // A new quantity for key A replaces its 3 rather than adding to it: 1 + (-1) = 0, and
            // a flat position shows "" rather than "0".
            main.UpdatePosition(new Position { Key = "A", Symbol = "TC.F.SHFE.rb.202405", Quantity = 1 });
            Assert.Equal(0, main.Position);
            Assert.Equal("", main.PositionString);
        }
    }
}
