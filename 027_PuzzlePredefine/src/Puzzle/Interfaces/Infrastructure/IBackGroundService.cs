/*
 * Hosts attached Action<object> tasks; StartTask takes an initial delay and interval, StopTask
 * stops.
 */
using System;

namespace Puzzle.Interfaces.Infrastructure
{
    public interface IBackGroundService
    {
        string HandlerName { get;  }

        void StartTask(double initDelay, double interval);

        void AttachTask(Action<object> bgTask);

        void DetachTask(Action<object> bgTask);

        void StopTask();
    }
}
