using System;
using Puzzle.Predefine.Enum;

namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// One trading session as a time-of-day range.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// 交易时段类型
        /// </summary>
        public SessionTypeEnum SessionType { get; }
        /// <summary>
        /// 是否跨日
        /// </summary>
        public bool OverDay { get; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public TimeSpan Begin { get; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public TimeSpan End { get; }

        /// <summary>
        /// Stored as given; Begin is not checked against End.
        /// </summary>
        public Session(SessionTypeEnum sessionType, bool overDay, TimeSpan begin, TimeSpan end)
        {
            SessionType = sessionType;
            OverDay = overDay;
            Begin = begin;
            End = end;
        }

        /// <summary>
        /// 是否时间段内
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public bool InSession(DateTime dateTime)
        {
            return InSession(dateTime.TimeOfDay);
        }

        /// <summary>
        /// 是否时间段内
        /// </summary>
        /// <param name="minutes"></param>
        /// <returns></returns>
        public bool InSession(TimeSpan minutes)
        {
            // Both ends count as inside. For a session with OverDay set, Begin is later than End,
            // so this test is never true.
            return minutes >= Begin && minutes <= End;
        }

        /// <summary>
        /// 是时间段内且时间段的最后时刻
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public bool IsInSessionLast(DateTime dateTime)
        {
            return IsInSessionLast(dateTime.TimeOfDay);
        }

        /// <summary>
        /// 是时间段内且时间段的最后时刻
        /// </summary>
        /// <param name="minutes"></param>
        /// <returns></returns>
        public bool IsInSessionLast(TimeSpan minutes)
        {
            // True only at exactly End, e.g. End 15:00:00 matches 15:00:00 but not 15:00:00.5.
            return InSession(minutes) && minutes == End;
        }
    }
}
