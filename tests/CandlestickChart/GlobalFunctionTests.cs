using System;
using CandlestickChart.Tools;
using Xunit;

namespace Client.Tests.CandlestickChart
{
    // MakeMinKData is not tested here: it is a member of CandlestickChartViewModel, whose fields
    // are WPF brushes and colours (PresentationCore), so the class does not load under Mono.
    // The call and month of a spread name are tested through QuikVol's GlobalFunction (tests/QuikVol).
    public class GlobalFunctionTests
    {
        private const string Header = "TC.SP.Algo.CandlestickChart.Spreads.";
        private const string Spread = Header + "TC.O.TWF.TXO.202406.C.18000" + "TC.O.TWF.TXO.202406.P.18000";

        [Fact]
        public void QuoteTimesAreUtcZeroIsNoTimeAndIntDatesKeepHourAndMinute()
        {
            Assert.False(GlobalFunction.GetLocalTime(0, 0, out _));
            Assert.True(GlobalFunction.GetLocalTime(20240604, 93005, out DateTime local));
            Assert.Equal(new DateTime(2024, 6, 4, 9, 30, 5, DateTimeKind.Utc).ToLocalTime(), local);

            Assert.Equal(202406041005, GlobalFunction.GetIntDate(new DateTime(2024, 6, 4, 10, 5, 0)));
            Assert.Equal(0, GlobalFunction.GetIntDate(default(DateTime)));
        }

        [Fact]
        public void TimesOfADayWithHourAndMinuteSwappedGiveDifferentIntDates()
        {
            Assert.NotEqual(GlobalFunction.GetIntDate(new DateTime(2024, 6, 4, 10, 5, 0)), GlobalFunction.GetIntDate(new DateTime(2024, 6, 4, 5, 10, 0)));
        }

        [Fact]
        public void ASpreadNameGivesItsStrikeAndANameWithoutCallOrMonthThrows()
        {
            Assert.Equal(18000d, GlobalFunction.FullSpreadToPriceDouble(Header, Spread));
            Assert.Equal("18000", GlobalFunction.FullSpreadToPriceString(Header, Spread));

            Assert.Throws<IndexOutOfRangeException>(() => GlobalFunction.FullSpreadToPriceDouble(Header, Header + "TC.F.TWF.TXF.202406"));
            Assert.Throws<IndexOutOfRangeException>(() => GlobalFunction.FullSpreadToYearAndMonthString(Header, Header + "TC.F.TWF"));
        }
    }
}
