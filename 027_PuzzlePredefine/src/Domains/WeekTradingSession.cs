/*
 * Maps each weekday to its TradingSession inside a start and end date window. Session queries
 * first check the window, whose bounds are inclusive, and then ask the session of that date's
 * weekday. Adding a session replaces any existing one for the same day. GetTradingSession and
 * AddTradingSession take the lock, while Count, the indexer and enumeration read the dictionary
 * directly.
 */
using Predefine.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Puzzle.Predefine.Domains
{
    public class WeekTradingSession : IEnumerable<TradingSession>
    {
        public int Count
        {
            get
            {
                return map.Count;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a day with no session, whereas GetTradingSession returns
        /// null.
        /// </summary>
        public TradingSession this[DayOfWeek index]
        {
            get
            {
                return map[index];
            }
        }

        public DateTime StartDateTime { get; private set;  }
        public DateTime EndDateTime { get; private set; }
        private ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        private Dictionary<DayOfWeek, TradingSession> map = new Dictionary<DayOfWeek, TradingSession>();

        public WeekTradingSession(DateTime startDateTime, DateTime endDateTime)
        {
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
        }

        public TradingSession GetTradingSession(DayOfWeek dayOfWeek)
        {
            TradingSession tradingSession = null;
            this.readerWriterLockSlim.ReadThreadSafe(() =>
            {
                if (this.map.ContainsKey(dayOfWeek))
                {
                    tradingSession = this.map[dayOfWeek];
                }
            });

            return tradingSession;
        }

        public void AddTradingSession(TradingSession tradingSession)
        {
            this.readerWriterLockSlim.WriteThreadSafe(() =>
            {
                // Keyed by the session's own DayOfWeek, so a second session for the same day
                // overwrites the first.
                this.map[tradingSession.DayOfWeek] = tradingSession;
            });
        }

        public IEnumerator<TradingSession> GetEnumerator()
        {
            return this.map.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.map.Values.GetEnumerator();
        }

        /// <summary>
        /// 判斷在本週交易時間內
        /// </summary>
        public bool InSession(DateTime dateTime)
        {
            // Both bounds are inclusive. A time outside the window returns false without any
            // lookup.
            if(dateTime < StartDateTime || dateTime > EndDateTime)
            {
                return false;
            }

            // Looks up the weekday of dateTime itself; a day with no entry gives false.
            TradingSession tradingSession = this.GetTradingSession(dateTime.DayOfWeek);
            return tradingSession != null && tradingSession.InSession(dateTime);
        }

        public bool IsInSessionLast(DateTime dateTime)
        {
            if (dateTime < StartDateTime || dateTime > EndDateTime)
            {
                return false;
            }


            // Same window check and weekday lookup as InSession, delegating to
            // TradingSession.IsInSessionLast.
            TradingSession tradingSession = this.GetTradingSession(dateTime.DayOfWeek);
            return tradingSession != null && tradingSession.IsInSessionLast(dateTime);
        }
    }
}
