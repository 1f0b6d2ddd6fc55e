/*
 * Tests the trading-session classes. A day's session holds both of its ends. A session whose end
 * is before its start is marked as crossing midnight. Tick points are laid out across a day's
 * sessions at a minute interval. A week answers only inside its date range, using the session last
 * added for a day. Each test adds sessions with AddSession before it queries them.
 */
using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains;
using Xunit;

namespace Client.Tests.Predefine
{
    public class TradingSessionTests
    {
        /// <summary>
        /// Builds a time of day with zero seconds, so every session end here falls on a whole
        /// minute.
        /// </summary>
        static TimeSpan T(int h, int m) => new TimeSpan(h, m, 0);

        [Fact]
        public void ASessionHoldsBothEndsAndItsLastMomentIsItsEnd()
        {
            var day = new TradingSession(DayOfWeek.Monday);
            // The third argument marks the day's closing session; with its start before its end,
            // OverDay is expected to stay false.
            day.AddSession(T(8, 45), T(13, 45), true);
            var monday = new DateTime(2024, 6, 3);

            Assert.True(day.InSession(monday + T(8, 45)));
            Assert.True(day.InSession(monday + T(13, 45)));
            // 13:46 is one minute past the end, so the inclusive end stops at 13:45.
            Assert.False(day.InSession(monday + T(13, 46)));
            Assert.True(day.IsInSessionLast(monday + T(13, 45)));
            Assert.False(day.IsInSessionLast(monday + T(13, 44)));
            Assert.False(day.OverDay);
        }

        [Fact]
        public void ASessionThatEndsBeforeItStartsRunsPastMidnight()
        {
            var night = new TradingSession(DayOfWeek.Monday);
            // From 15:00 to 05:00 the end comes before the start, and that alone is what sets
            // OverDay here.
            night.AddSession(T(15, 0), T(5, 0));

            Assert.True(night.OverDay);
            // 23:00 on the Monday falls in the part of the session before midnight.
            Assert.True(night.InSession(new DateTime(2024, 6, 3, 23, 0, 0)));
        }

        [Fact]
        public void TickPointsCarryTheUnusedPartOfAnIntervalIntoTheNextSession()
        {
            var day = new TradingSession(DayOfWeek.Monday);
            day.AddSession(T(9, 0), T(9, 40));
            day.AddSession(T(10, 0), T(11, 0), true);

            // 09:30 to 09:40 uses 10 of the 15 minutes, so the next point is 5 minutes into the
            // second session; the closing session's end is always a point.
            Assert.Equal(new List<TimeSpan> { T(9, 0), T(9, 15), T(9, 30), T(10, 0), T(10, 5), T(10, 20), T(10, 35), T(10, 50), T(11, 0) },
                day.GetTimeSpanPoint(15));

            // Setting zero leaves the interval read back at 15, the value of the last
            // GetTimeSpanPoint call.
            day.Interval = 0;
            Assert.Equal(15, day.Interval);
        }

        [Fact]
        public void TickPointsAskedAgainWithTheSameIntervalIncludeASessionAddedSince()
        {
            var day = new TradingSession(DayOfWeek.Monday);
            day.AddSession(T(9, 0), T(9, 30));
            // A first call with interval 15 is made while only one session exists; the second call
            // with the same interval must not answer from it.
            day.GetTimeSpanPoint(15);
            day.AddSession(T(10, 0), T(10, 30), true);

            Assert.Equal(new List<TimeSpan> { T(9, 0), T(9, 15), T(9, 30), T(10, 0), T(10, 15), T(10, 30) },
                day.GetTimeSpanPoint(15));
        }

        [Fact]
        public void AWeekAnswersOnlyWithinItsDatesAndForDaysItHolds()
        {
            // The range runs from a Monday to the Saturday after it.
            var week = new WeekTradingSession(new DateTime(2024, 6, 3), new DateTime(2024, 6, 8));
            var first = new TradingSession(DayOfWeek.Monday);
            first.AddSession(T(9, 0), T(10, 0));
            var second = new TradingSession(DayOfWeek.Monday);
            second.AddSession(T(13, 0), T(14, 0));
            week.AddTradingSession(first);
            // Both sessions are for Monday, so the second replaces the first and Count stays one:
            // 13:30 is in session, but 09:30, in the first one's hours, is not.
            week.AddTradingSession(second);

            Assert.Equal(1, week.Count);
            Assert.True(week.InSession(new DateTime(2024, 6, 3, 13, 30, 0)));
            Assert.False(week.InSession(new DateTime(2024, 6, 3, 9, 30, 0)));
            // The Tuesday is inside the range but holds no session; the Monday after the range is
            // outside it, though the week holds a Monday.
            Assert.False(week.InSession(new DateTime(2024, 6, 4, 13, 30, 0)));
            Assert.False(week.InSession(new DateTime(2024, 6, 10, 13, 30, 0)));
            Assert.Null(week.GetTradingSession(DayOfWeek.Sunday));
        }
    }
}
