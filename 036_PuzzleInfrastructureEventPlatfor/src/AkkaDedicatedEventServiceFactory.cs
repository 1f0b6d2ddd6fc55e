/*
 * Caches dedicated event services by channel name behind one lock. The six-argument
 * FetchDedicatedEventService is the only place a handler is built; every other overload forwards
 * to it, passing 0 actors, -1 for both step timings, and null registrations or error callback
 * where those are not given. The first fetch of a channel creates the service, so a later fetch
 * with different settings gets the existing one unchanged. DestroyDedicatedEventService takes the
 * entry out under the lock and disposes it afterwards, so a fetch after destroy builds a fresh
 * service.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Infrastructure;
using System;
using System.Collections.Generic;

namespace Puzzle.Infrastructure.EventPlatform.Akka
{
    /// <summary>
    /// Keeps one dedicated event service per channel: the first fetch of a channel creates it (its
    /// actors are named after the channel), later fetches return it, Destroy stops it. Values not
    /// given fall back to the handler's own: three actors, no step timer, no registrations.
    /// </summary>
    public class AkkaDedicatedEventServiceFactory : IDedicatedEventServiceFactory
    {
        /// <summary>
        /// Keyed with the default ordinal string comparer, so channel names that differ only in
        /// case are separate services. The dictionary is also the lock object for both fetch and
        /// destroy.
        /// </summary>
        private readonly Dictionary<string, IDedicatedEventService> services = new Dictionary<string, IDedicatedEventService>();

        public IDedicatedEventService FetchDedicatedEventService(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args, Action<string> OnError)
        {
            lock (services)
            {
                // A null channel makes TryGetValue throw ArgumentNullException before anything is
                // created.
                if (!services.TryGetValue(channel, out IDedicatedEventService service))
                {
                    // Construction runs inside the lock, so two threads fetching the same new
                    // channel at once cannot build two handlers. numOfActor, the timings and args
                    // only take effect on this first fetch.
                    service = new AkkaDedicatedHandler(channel, numOfActor, initDelayStepTask, intervalStepTask, args, OnError);
                    services.Add(channel, service);
                }
                return service;
            }
        }

        public void DestroyDedicatedEventService(string channel)
        {
            IDedicatedEventService service;
            lock (services)
            {
                if (!services.TryGetValue(channel, out service))
                {
                    // An unknown or already destroyed channel does nothing, so destroying twice is
                    // harmless.
                    return;
                }
                services.Remove(channel);
            }
            // Disposed outside the lock so a slow shutdown does not block fetches of other
            // channels. Because the entry is already gone, a concurrent fetch of this channel gets
            // a new service rather than the one being disposed.
            service.Dispose();
        }

        public IDedicatedEventService FetchDedicatedEventService<T>(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args) where T : IDedicatedEventService
            => FetchDedicatedEventService(channel, numOfActor, initDelayStepTask, intervalStepTask, args, null);

        public IDedicatedEventService FetchDedicatedEventService<T>(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args, Action<string> OnError) where T : IDedicatedEventService
            => FetchDedicatedEventService(channel, numOfActor, initDelayStepTask, intervalStepTask, args, OnError);

        /// <summary>
        /// Example: FetchDedicatedEventService("Quotes", args) calls the main overload with
        /// ("Quotes", 0, -1, -1, args, null).
        /// </summary>
        public IDedicatedEventService FetchDedicatedEventService(string channel, EPDedicatedServiceRegArgs args)
            => FetchDedicatedEventService(channel, 0, -1, -1, args, null);

        public IDedicatedEventService FetchDedicatedEventService(string channel, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args)
            => FetchDedicatedEventService(channel, 0, initDelayStepTask, intervalStepTask, args, null);

        public IDedicatedEventService FetchDedicatedEventService(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args)
            => FetchDedicatedEventService(channel, numOfActor, initDelayStepTask, intervalStepTask, args, null);

        public IDedicatedEventService FetchDedicatedEventService(string channel)
            => FetchDedicatedEventService(channel, 0, -1, -1, null, null);

        public IDedicatedEventService FetchDedicatedEventService(string channel, int numOfActor)
            => FetchDedicatedEventService(channel, numOfActor, -1, -1, null, null);

        public IDedicatedEventService FetchDedicatedEventService(string channel, double initDelayStepTask, double intervalStepTask)
            => FetchDedicatedEventService(channel, 0, initDelayStepTask, intervalStepTask, null, null);

        public IDedicatedEventService FetchDedicatedEventService(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask)
            => FetchDedicatedEventService(channel, numOfActor, initDelayStepTask, intervalStepTask, null, null);

        public IDedicatedEventService FetchDedicatedEventService(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask, Action<string> OnError)
            => FetchDedicatedEventService(channel, numOfActor, initDelayStepTask, intervalStepTask, null, OnError);
    }
}
