/*
 * Holds one day's trading sessions as time-of-day ranges. It answers whether a time falls in any
 * session or in a last session, and builds sorted tick points at a minute interval. The session
 * list and the tick set each have their own reader-writer lock. An end earlier than its start is
 * shifted forward by 24 hours, which marks the day as crossing midnight. The first session added
 * is flagged first, and sessions added with isLast are flagged last; the last session's end always
 * becomes a tick point.
 */
using Predefine.Utilities;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// 交易時間
    /// </summary>
    public class TradingSession
    {
        /// <summary>
        /// DoExpandDateTime takes this lock before the session lock. AddSession releases the
        /// session write lock before rebuilding, so the two are never held in the opposite order.
        /// </summary>
        private ReaderWriterLockSlim dateTimePointReaderWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// The sorted set removes duplicates and keeps order, so a session ending at 10:00 and the
        /// next beginning at 10:00 give one 10:00 point.
        /// </summary>
        private SortedSet<TimeSpan> dateTimePointSet = new SortedSet<TimeSpan>();

        private List<Session> list = new List<Session>();
        private ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();

        private Session sessionStart;

        /// <summary>
        /// The session most recently added with isLast; its End is always added as a final point.
        /// </summary>
        private Session sessionEnd;

        private int interval;

        /// <summary>
        /// Set once any start or end goes past 24 hours and never reset. Sessions created earlier
        /// keep the value they were given.
        /// </summary>
        public bool OverDay { get; private set; }

        public DayOfWeek DayOfWeek { get; private set; }


        /// <summary>
        /// 設定時間經過刻度 分鐘
        /// 0 - 表示不會對時間刻度
        /// </summary>
        public int Interval
        {
            get
            {
                return interval;
            }
            set
            {
                // Unchanged or non-positive values are ignored, so setting it rebuilds tick points
                // only when the interval really changes.
                if (interval == value)
                {
                    return;
                }

                if (value <= 0)
                {
                    return;
                }

                interval = value;
                DoExpandDateTime(interval);
            }
        }


        /// <summary>
        /// 交易時間
        /// </summary>
        /// <param name="dayOfWeek">每週開始區間</param>
        public TradingSession(DayOfWeek dayOfWeek)
        {
            this.DayOfWeek = dayOfWeek;
        }

        /// <summary>
        /// Until a positive interval has been set, no points have been built and the list is empty.
        /// </summary>
        public List<TimeSpan> GetTimeSpanPoint()
        {
            return GetTimeSpanPoint(Interval);
        }

        /// <summary>
        /// Setting Interval rebuilds the points only when the value differs; AddSession rebuilds
        /// them once an interval is set, so they include sessions added since.
        /// </summary>
        public List<TimeSpan> GetTimeSpanPoint(int interval)
        {
            // A non-positive argument is ignored by the setter, so the points built for the
            // previous interval are returned.
            this.Interval = interval;
            return dateTimePointSet.ToList();
        }

        /// <summary>
        /// Rebuilds every tick point from all sessions. A session's leftover partial interval is
        /// carried into the next session. For example, with 15 minutes and 09:00 to 09:40, points
        /// 09:00, 09:15 and 09:30 are added, 09:30 to 09:40 uses 10 of the 15 minutes, and the next
        /// session's first step is the 5 that remain.
        /// </summary>
        private void DoExpandDateTime(int interval)
        {
            TimeSpan intervalTimeSpan = new TimeSpan(0, interval, 0);
            // offSetTimeSpan is the next step. It shrinks to the leftover after a partial
            // interval, while intervalTimeSpan stays the full interval.
            TimeSpan offSetTimeSpan = new TimeSpan(0, interval, 0);

            dateTimePointReaderWriterLockSlim.WriteThreadSafe(() =>
            {
                dateTimePointSet.Clear();
                this.readerWriterLockSlim.ReadThreadSafe(() =>
                {
                    for (int i = 0; i < this.list.Count; i++)
                    {
                        Session session = this.list[i];
                        // A session's begin is always a point, even when a leftover is being
                        // carried. With 5 minutes carried into 10:00 to 11:00 at 15 minutes, the
                        // points are 10:00, 10:05, 10:20 and so on.
                        TimeSpan keyTimeSpan = session.Begin;
                        dateTimePointSet.Add(keyTimeSpan);

                        // The strict less-than leaves a step that lands exactly on End to the
                        // checks below.
                        while (keyTimeSpan + offSetTimeSpan < session.End)
                        {
                            keyTimeSpan += offSetTimeSpan;
                            dateTimePointSet.Add(keyTimeSpan);
                            // After the first step of a session, which may be a carried leftover,
                            // steps go back to the full interval.
                            offSetTimeSpan = new TimeSpan(0, this.Interval, 0);
                        }

                        // The last session gets its End even off the grid: 13:30 to 13:45 at 10
                        // minutes gives 13:30, 13:40 and 13:45.
                        if (session == sessionEnd)
                        {
                            dateTimePointSet.Add(sessionEnd.End);
                        }
                        else if (keyTimeSpan + offSetTimeSpan == session.End)
                        {
                            keyTimeSpan += offSetTimeSpan;
                            dateTimePointSet.Add(keyTimeSpan);
                        }
                        else
                        {
                            // With 15 minutes, the last point 09:30 and End 09:40, the leftover is
                            // 15 - 10 = 5 minutes.
                            offSetTimeSpan = intervalTimeSpan - (session.End - keyTimeSpan);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 是否在交易時段
        /// </summary>
        public bool InSession(DateTime dateTime)
        {
            // True as soon as any session contains the time; with no sessions it is false.
            bool inSession = false;
            this.readerWriterLockSlim.ReadThreadSafe(() =>
            {
                for (int i = 0; i < this.list.Count; i++)
                {
                    if (this.list[i].InSession(dateTime))
                    {
                        inSession = true;
                        break;
                    }
                }
            });

            return inSession;
        }

        public bool IsInSessionLast(DateTime dateTime)
        {
            bool isInSessionLast = false;
            this.readerWriterLockSlim.ReadThreadSafe(() =>
            {
                for (int i = 0; i < this.list.Count; i++)
                {
                    if (this.list[i].IsInSessionLast(dateTime))
                    {
                        isInSessionLast = true;
                        break;
                    }
                }
            });

            return isInSessionLast;
        }

        /// <summary>
        /// The rebuild runs after the write lock is released, and only once a positive interval
        /// exists.
        /// </summary>
        public void AddSession(TimeSpan start, TimeSpan end, bool isLast = false)
        {
            this.readerWriterLockSlim.WriteThreadSafe(() =>
            {
                this.DoAddSession(start, end, isLast);
            });
            if (interval > 0)
            {
                DoExpandDateTime(interval);
            }
        }

        private void DoAddSession(TimeSpan start, TimeSpan end, bool isLast = false)
        {
            Session session = null;
            TimeSpan twentyFourHour = new TimeSpan(24, 0, 0);

            // An end before its start means the session crosses midnight: 22:00 to 05:00 becomes
            // 22:00 to 29:00, which then sets OverDay.
            if (end < start)
            {
                end += twentyFourHour;
            }

            if (start > twentyFourHour)
            {
                this.OverDay = true;
            }

            if (end > twentyFourHour)
            {
                this.OverDay = true;
            }

            Predefine.Enum.SessionTypeEnum sessionType = Enum.SessionTypeEnum.None;
            // Only the first session added gets FirstSession. One session can carry both flags
            // when it is also added with isLast.
            if (list.Count == 0)
            {
                sessionType |= Enum.SessionTypeEnum.FirstSession;
            }
            if (isLast)
            {
                sessionType |= Enum.SessionTypeEnum.LastSession;
            }
            session = new Session(sessionType, this.OverDay, start, end);

            if ((session.SessionType & Enum.SessionTypeEnum.FirstSession) == Enum.SessionTypeEnum.FirstSession)
            {
                this.sessionStart = session;
            }
            if ((session.SessionType & Enum.SessionTypeEnum.LastSession) == Enum.SessionTypeEnum.LastSession)
            {
                // If several sessions are added with isLast, the most recent one becomes
                // sessionEnd.
                this.sessionEnd = session;
            }
            list.Add(session);
        }
    }
}
