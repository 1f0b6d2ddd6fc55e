using System;
using VolatilityTrend;
using Xunit;

namespace Client.Tests.VolatilityTrend
{
    // The month and spread grids, the quote grid and the chart panes hold WPF brushes and colours
    // (PresentationCore), so their classes do not load under Mono; their jobs are followed through
    // the code. Tested here: the chart's time labels and the month bands' settings.
    public class VolatilityTrendTests
    {
        [Fact]
        public void TimeLabelsDropSecondsShowDaysForDayBarsAndNothingForAnEmptySlot()
        {
            var provider = new CustomCategoryDateTimeAxisLabelProvider();
            DateTime time = new DateTime(2024, 6, 4, 9, 15, 42);

            Assert.Equal("06/04 09:15", provider.FormatLabel(time));
            Assert.Equal("06/04 09:15", provider.FormatCursorLabel(time));
            Assert.Equal("", provider.FormatLabel(null));
            Assert.Equal("", provider.FormatCursorLabel(DateTime.MinValue));

            provider.ntype = 1;
            Assert.Equal("06/04", provider.FormatLabel(time));
            Assert.Equal("06/04", provider.FormatCursorLabel(time));
        }

        [Fact]
        public void AMonthsBandsStartAtMinusOneToOneAndItShowsWithoutTheCentury()
        {
            var setting = new MonthSettingData { strMonth = "202406" };

            Assert.Equal("2406", setting.strShowMonth);
            Assert.Equal("1.00", setting.strCalldUp);
            Assert.Equal("1.00", setting.strPutdUp);
            Assert.Equal("-1.00", setting.strCalldDown);
            Assert.Equal("-1.00", setting.strPutdDown);
            Assert.Throws<ArgumentOutOfRangeException>(() => new MonthSettingData { strMonth = "2" });
        }
    }
}
