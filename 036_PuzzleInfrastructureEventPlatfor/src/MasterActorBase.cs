/*
 * Gives each derived actor per-message timing and an optional self-scheduled diagnostic tick.
 * Every message except the tick goes through the sealed OnReceive, which times the subclass's
 * OnReceived and folds the result into a per-type count, total and maximum. The tick goes straight
 * to ExecDiagnosticTask instead, where a subclass can read GetTaskExecElapseReport and
 * GetNumberOfMessages and pass statements to SendStatement. PreStart sets up the schedule and
 * PostStop cancels it.
 */
using Akka.Actor;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Diagnostic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Puzzle.Infrastructure.EventPlatform.Akka
{
    /// <summary>
    /// Base of the event-platform actors: subclasses handle messages in OnReceived, which is timed
    /// per message type. With diagnostics on, the actor ticks itself every intervalDiagnostic ms
    /// (first after initDelayDiagnostic ms) and reports through ExecDiagnosticTask.
    /// </summary>
    public abstract class MasterActorBase : UntypedActor
    {
        /// <summary>
        /// Receives SendStatement output; when null, no tick is scheduled and statements are
        /// dropped.
        /// </summary>
        private readonly IActorRef _diagnosticActorRef;
        private readonly bool _enableDiagnostic;
        private readonly double _initDelayDiagnostic;
        private readonly double _intervalDiagnostic;
        private ICancelable _diagnosticSchedule;
        /// <summary>
        /// Only touched while the actor processes a message, which Akka does one at a time, so it
        /// needs no lock.
        /// </summary>
        private readonly Dictionary<Type, TaskElapse> _elapses = new Dictionary<Type, TaskElapse>();

        protected MasterActorBase(IActorRef diagnosticActorRef, bool enableDiagnostic, double initDelayDiagnostic, double intervalDiagnostic)
        {
            _diagnosticActorRef = diagnosticActorRef;
            _enableDiagnostic = enableDiagnostic;
            _initDelayDiagnostic = initDelayDiagnostic;
            _intervalDiagnostic = intervalDiagnostic;
        }

        protected override void PreStart()
        {
            base.PreStart();
            if (_enableDiagnostic && _diagnosticActorRef != null)
            {
                // The tick is sent to Self with Self as sender; cancelling it in PostStop keeps it
                // from firing after the actor stops.
                _diagnosticSchedule = Context.System.Scheduler.ScheduleTellRepeatedlyCancelable(
                    TimeSpan.FromMilliseconds(_initDelayDiagnostic), TimeSpan.FromMilliseconds(_intervalDiagnostic),
                    Self, new EPDiagnosticTaskExec(), Self);
            }
        }

        protected override void PostStop()
        {
            _diagnosticSchedule?.Cancel();
            base.PostStop();
        }

        protected sealed override void OnReceive(object message)
        {
            if (message is EPDiagnosticTaskExec task)
            {
                ExecDiagnosticTask(task);
                return;
            }
            // If OnReceived throws, the exception leaves before the timing is recorded, so failed
            // messages are missing from the report.
            Stopwatch watch = Stopwatch.StartNew();
            OnReceived(message);
            watch.Stop();
            // A null message is handled but not counted, since it has no type to key on.
            if (message != null)
            {
                if (!_elapses.TryGetValue(message.GetType(), out TaskElapse elapse))
                {
                    _elapses[message.GetType()] = elapse = new TaskElapse();
                }
                elapse.Count++;
                elapse.Total += watch.Elapsed;
                if (watch.Elapsed > elapse.Max)
                {
                    elapse.Max = watch.Elapsed;
                }
            }
        }

        protected abstract void OnReceived(object obj);

        protected virtual void ExecDiagnosticTask(EPDiagnosticTaskExec taskObj)
        {
        }

        /// <summary>
        /// The messages waiting in this actor's mailbox.
        /// </summary>
        protected int GetNumberOfMessages()
        {
            return ((ActorCell)Context).NumberOfMessages;
        }

        /// <summary>
        /// One line per message type handled: how many, and their mean and longest time.
        /// </summary>
        protected string[] GetTaskExecElapseReport()
        {
            // Any entry has a count of at least 1, so the mean never divides by zero. For example,
            // three messages of 2, 4 and 6 ms give n=3 avg=4ms max=6ms.
            return _elapses.Select(e => string.Format("{0}: n={1} avg={2:0.###}ms max={3:0.###}ms", e.Key.Name, e.Value.Count,
                e.Value.Total.TotalMilliseconds / e.Value.Count, e.Value.Max.TotalMilliseconds)).ToArray();
        }

        protected void SendStatement(DiagnosticStatementBase statement)
        {
            _diagnosticActorRef?.Tell(statement, Self);
        }

        private class TaskElapse
        {
            public long Count;
            public TimeSpan Total;
            public TimeSpan Max;
        }
    }
}
