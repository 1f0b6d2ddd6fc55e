/*
 * Fetches or destroys IDedicatedEventService instances by channel name. Overloads layer optional
 * settings on top of the channel: actor count, step-task initial delay and interval,
 * EPDedicatedServiceRegArgs registration args, and OnError. The generic overloads also constrain
 * the implementation type T. Overloads that omit a setting leave its value to the implementation.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using System;

namespace Puzzle.Interfaces.Infrastructure
{
    public interface IDedicatedEventServiceFactory
    {
        IDedicatedEventService FetchDedicatedEventService<T>(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args) where T : IDedicatedEventService;
        IDedicatedEventService FetchDedicatedEventService<T>(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args, Action<string> OnError) where T : IDedicatedEventService;
        IDedicatedEventService FetchDedicatedEventService(string channel, EPDedicatedServiceRegArgs args);
        IDedicatedEventService FetchDedicatedEventService(string channel, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args);
        IDedicatedEventService FetchDedicatedEventService(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args);
        IDedicatedEventService FetchDedicatedEventService(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args, Action<string> OnError);

        /// <summary>
        /// These overloads take no EPDedicatedServiceRegArgs, while every overload above takes it.
        /// </summary>
        IDedicatedEventService FetchDedicatedEventService(string channel);
        IDedicatedEventService FetchDedicatedEventService(string channel, int numOfActor);
        IDedicatedEventService FetchDedicatedEventService(string channel, double initDelayStepTask, double intervalStepTask);
        IDedicatedEventService FetchDedicatedEventService(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask);
        IDedicatedEventService FetchDedicatedEventService(string channel, int numOfActor, double initDelayStepTask, double intervalStepTask, Action<string> OnError);

        /// <summary>
        /// Destroys by channel name alone; there is no per-type or per-args variant.
        /// </summary>
        void DestroyDedicatedEventService(string channel);
    }
}
