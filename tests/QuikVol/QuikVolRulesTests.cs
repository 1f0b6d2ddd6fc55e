/*
 * Checks the QuikVol helpers that read a spread symbol, built from a header, an optional extra
 * word, the call leg and the put leg, and the trading intervals that tell which session a time
 * falls in, including one that runs past midnight.
 */
using System;
using System.Collections.Generic;
using CandlestickChart.DataStructures;
using QuikVol.Tools;
using Xunit;

namespace Client.Tests.QuikVol
{
    public class QuikVolRulesTests
    {
        private const string Header = "TC.SP.Algo.QuikVol.Spreads.";
        private const string Call = "TC.O.TWF.TXO.202406.C.18000";
        private const string Put = "TC.O.TWF.TXO.202406.P.18000";

        [Fact]
        public void ASpreadNameGivesBackItsCallAndMonthWithOrWithoutExtraWords()
        {
            // The call leg comes back whether or not a word such as StraddleTimeValue sits between
            // the header and the legs.
            Assert.Equal(Call, GlobalFunction.FullSpreadToSimpleSymbol(Header, Header + Call + Put));
            Assert.Equal(Call, GlobalFunction.FullSpreadToSimpleSymbol(Header + "StraddleTimeValue", Header + "StraddleTimeValue" + Call + Put));
            Assert.Equal(202406, GlobalFunction.FullSpreadToYearAndMonthInt(Header + "StraddleTimeValue", Header + "StraddleTimeValue" + Call + Put));
            Assert.Equal("202406", GlobalFunction.SymbolToYearAndMonthString(Call));
            // The year and month are the fifth dot part; TC.O.TWF has only three parts, so
            // indexing throws.
            Assert.Throws<IndexOutOfRangeException>(() => GlobalFunction.SymbolToYearAndMonthString("TC.O.TWF"));
        }

        [Fact]
        public void ASessionOverMidnightHoldsLateAndEarlyTimesAndItsClose()
        {
            // As the view model reads "08:45~13:45;15:00~05:00": local times of a fixed date.
            var sessions = new List<TradingInterval>
            {
                new TradingInterval(new DateTime(2020, 6, 1, 8, 45, 0), new DateTime(2020, 6, 1, 13, 45, 0)),
                new TradingInterval(new DateTime(2020, 6, 1, 15, 0, 0), new DateTime(2020, 6, 1, 5, 0, 0)),
            };

            Assert.False(sessions[0].IsCrossDay);
            // An end earlier in the day than the start marks a session that crosses midnight.
            Assert.True(sessions[1].IsCrossDay);

            // Only the time of day counts: the sessions are dated 2020 and the checked times 2024,
            // and 23:00 and 02:00 both fall in the night session.
            Assert.Equal(1, TradingInterval.CheckIntervalIndex(sessions, new DateTime(2024, 6, 4, 23, 0, 0)));
            Assert.Equal(1, TradingInterval.CheckIntervalIndex(sessions, new DateTime(2024, 6, 5, 2, 0, 0)));
            // Both ends are inclusive: 05:00 and 13:45 match, while 05:00:01 does not.
            Assert.Equal(1, TradingInterval.CheckIntervalIndex(sessions, new DateTime(2024, 6, 5, 5, 0, 0)));
            Assert.Equal(0, TradingInterval.CheckIntervalIndex(sessions, new DateTime(2024, 6, 5, 13, 45, 0)));
            Assert.Equal(-1, TradingInterval.CheckIntervalIndex(sessions, new DateTime(2024, 6, 5, 5, 0, 1)));
            // 14:30 lies between the two sessions and gives -1, and 07:00 is in no session.
            Assert.Equal(-1, TradingInterval.CheckIntervalIndex(sessions, new DateTime(2024, 6, 5, 14, 30, 0)));
            Assert.False(TradingInterval.CheckIsInTheTradingInterval(sessions, new DateTime(2024, 6, 5, 7, 0, 0)));
        }
    }
}
