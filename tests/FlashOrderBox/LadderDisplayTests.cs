/*
 * Tests the colour codes that QuoteSummaryDataViewModel gives a last price and an
 * implied-volatility change, and the text AccountDataViewModel builds for an account. The colour
 * is re-derived when the price or a limit changes.
 */
using Client.Tests.I4Framework;
using FlashOrderBox.DataModels;
using Xunit;

namespace Client.Tests.FlashOrderBox
{
    /// <summary>
    /// The price ladder's (035) quote summary and account figures, which its panels bind to. The
    /// ladder itself, which builds and sends the orders, is a WPF control and is followed through
    /// the code.
    /// </summary>
    [Collection("I4Framework")]
    public class LadderDisplayTests
    {
        [Theory]
        [InlineData(112, 3)]
        [InlineData(105, 1)]
        [InlineData(100, 0)]
        [InlineData(95, 2)]
        [InlineData(90, 4)]
        [InlineData(0, 0)]
        public void APriceIsColouredAgainstTheLimitsBeforeTheReference(long last, int colour)
        {
            // The limits win over the reference. 112 is above 110 and gives 3, not the
            // above-reference 1, and 90 equals the lower limit and gives 4, not 2. 105 gives 1, 95
            // gives 2, 100 gives 0, and a last of 0 gives 0.
            var summary = new QuoteSummaryDataViewModel("") { lReference = 100, lUpper = 110, lLower = 90 };

            summary.lLast = last;

            Assert.Equal(colour, summary.ColorLast);
        }

        [Fact]
        public void WithoutAQuoteNoPriceIsColouredAndALimitChangeRecolours()
        {
            var summary = new QuoteSummaryDataViewModel("");
            summary.ClearData();
            summary.lLast = 105;
            Assert.Equal(0, summary.ColorLast);

            var changed = new System.Collections.Generic.List<string>();
            summary.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Only the limit changes here, yet ColorLast is raised and becomes 3, because 105 now
            // equals the upper limit even after ClearData.
            summary.lUpper = 105;

            Assert.Contains("ColorLast", changed);
            Assert.Equal(3, summary.ColorLast);
        }

        [Theory]
        [InlineData("+1.2", 1)]
        [InlineData("-0.3", 2)]
        [InlineData("0", 0)]
        [InlineData("", 0)]
        [InlineData("1.2%", 0)]
        public void AnImpliedVolatilityChangeIsColouredByItsSign(string change, int colour)
        {
            // Only a leading + (1) or - (2) colours the change. A bare 0, an empty string and an
            // unsigned 1.2% all give 0.
            var summary = new QuoteSummaryDataViewModel("") { IVChange = change };

            Assert.Equal(colour, summary.ColorIVChange);
        }

        [Theory]
        [InlineData("A-123-9", "SF", "123 (N) (Stock/Future)")]
        [InlineData("1998_77-1", "O", "1998_77-1 (N) (Option)")]
        [InlineData("8888", "", "8888 (N) ()")]
        public void AnAccountShowsItsNumberNameAndMarkets(string account, string accountType, string display)
        {
            using (new FrameworkTestFolder())
            {
                // The text is the number, then the name and the markets, each in parentheses.
                // A-123-9 shows only 123, while 1998_77-1 and 8888 show in full. SF reads
                // Stock/Future, O reads Option, and an empty type leaves empty brackets.
                var data = new AccountDataViewModel(account, "N", "B1", "Broker", accountType, "");

                Assert.Equal(display, data.AccountDisplay);
            }
        }
    }
}
