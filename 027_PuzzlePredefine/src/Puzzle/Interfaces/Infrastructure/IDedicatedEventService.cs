/*
 * Event service with NumOfActor actors, step-task timing and an OnError callback that registers
 * dedicated tasks per task id and event type as well as step tasks. Its add, delete and register
 * methods return the service, so calls chain. Tasks receive Dictionary<string, object> caches,
 * which the cache helpers read and mark as dirty or kept.
 */
using Puzzle.Predefine.Interfaces.Infrastructure;
using System;
using System.Collections.Generic;

namespace Puzzle.Interfaces.Infrastructure
{
    public interface IDedicatedEventService : IMassiveEventService , IDisposable
    {
        string HandlerName { get; }
        int NumOfActor { get; }
        double InitialDelayStepTask { get; }
        double IntervalStepTask { get; }
        Action<string> OnError { get; }

        /// <summary>
        /// Dedicated task callbacks take a string, the event object and two dictionaries; step
        /// tasks take the string and the two dictionaries but no event.
        /// </summary>
        IDedicatedEventService AddTask(string taskUID, Type eventType, Action<string, object, Dictionary<string, object>, Dictionary<string, object>> dedicateTask);
        IDedicatedEventService DelTask(string taskUID, Type eventType, Action<string, object, Dictionary<string, object>, Dictionary<string, object>> dedicateTask);
        IDedicatedEventService DeleteAll();

        IDedicatedEventService RegisterStepTask(Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask);
        IDedicatedEventService UnregisterStepTask(Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask);
        IDedicatedEventService UnregisterAllStepTask();
        string GetActorName(string key);

        void FeedAll(object ev);
        object GetCacheKeep(Dictionary<string, object> cache);
        void SetCacheKeep(Dictionary<string, object> cache, object keep);
        string[] GetKeysInTheActor(Dictionary<string, object> shareCache);
        bool IsDirty(Dictionary<string, object> cache);
        void SetDirty(Dictionary<string, object> cache, bool dirty);
    }
}
