/*
 * Builds a SciChart discontinuous date-time calendar that skips time before 09:30 and from 16:00
 * to midnight, Saturdays, Sundays and four listed dates, so those gaps drop out of the axis.
 */
using SciChart.Charting.Numerics.Calendars;
using SciChart.Data.Model;
using System;

namespace QuikVol.Calendars
{
	public class QuikVolCalendars : DiscontinuousDateTimeCalendarBase
  {
    public QuikVolCalendars()
    {
      SkipDayTimeRange.Add(new TimeSpanRange(new TimeSpan(0, 0, 0), new TimeSpan(9, 30, 0)));
      SkipDayTimeRange.Add(new TimeSpanRange(new TimeSpan(16, 0, 0), new TimeSpan(24, 0, 0)));
      SkipDaysInWeek.Add(DayOfWeek.Saturday);
      SkipDaysInWeek.Add(DayOfWeek.Sunday);
      SkipDates.Add(new DateTime(2015, 12, 25));
      SkipDates.Add(new DateTime(2016, 01, 01));
      SkipDates.Add(new DateTime(2016, 01, 18));
      SkipDates.Add(new DateTime(2016, 11, 24));
    }
  }
}
