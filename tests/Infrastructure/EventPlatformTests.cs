/*
 * The tests cover two in-process messaging facilities: the EventPlatformFactory's
 * publish/subscribe channels, with their error callback, and the Akka dedicated event service. The
 * dedicated service routes each key to one actor and runs step tasks on a timer. Each
 * dedicated-service test uses a GUID channel name, so no service left from another test is
 * fetched. It destroys that service in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Akka.Actor;
using Puzzle.Infrastructure.EventPlatform.Akka;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Enum;
using Xunit;

namespace Client.Tests.Infrastructure
{
    public class EventPlatformTests
    {
        /// <summary>
        /// Settable overrides let each test supply its own key, value and per-event task.
        /// </summary>
        private class QuoteEvent : EPDedicatedEventBase
        {
            public override string Key { get; set; }
            public override object Value { get; set; }
            public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
        }

        [Fact]
        public void APublishReachesEverySubscriberOfItsChannelAndNoOther()
        {
            var factory = new EventPlatformFactory();
            var errors = new List<string>();
            var got = new List<string>();
            // A channel fetched by its enum member and by that member's name is one channel.
            var byEnum = factory.FetchEventPlatform(EventPlatformChannelEnum.OpenWidget, errors.Add);
            var byName = factory.FetchEventPlatform("OpenWidget");
            Action<object> first = o => got.Add("first " + o);
            // A throwing subscriber does not stop the others. Each publish sends one message to
            // the error callback, giving 2 errors for w1 and w2.
            byEnum.Subscribe(o => throw new InvalidOperationException("broken widget"));
            byEnum.Subscribe(first);
            byName.Subscribe(o => got.Add("second " + o));
            factory.FetchEventPlatform(EventPlatformChannelEnum.CloseWidgetByMdi).Subscribe(o => got.Add("other " + o));

            byName.Publish("w1");
            byEnum.Unsubscribe(first);
            byEnum.Publish("w2");

            // Subscribers run in the order they subscribed, and the CloseWidgetByMdi subscriber
            // never fires.
            Assert.Equal(new[] { "first w1", "second w1", "second w2" }, got);
            Assert.Equal(2, errors.Count);
            Assert.Contains("broken widget", errors[0]);
        }

        [Fact]
        public void ADedicatedServiceRoutesEachKeyToOneActorAndTheTaskOfItsType()
        {
            var factory = new AkkaDedicatedEventServiceFactory();
            string channel = "Quotes_" + Guid.NewGuid().ToString("N");
            var service = factory.FetchDedicatedEventService(channel, 3);
            Assert.Same(service, factory.FetchDedicatedEventService(channel));
            var actorOfKey = new ConcurrentDictionary<string, ConcurrentBag<string>>();
            // 30 = 3 rounds × 10 keys; each handled event signals once.
            var done = new CountdownEvent(30);
            try
            {
                service.AddTask("quote", typeof(QuoteEvent), (key, value, cache, shareCache) =>
                {
                    actorOfKey.GetOrAdd(key, k => new ConcurrentBag<string>()).Add(ActorCell.GetCurrentSelfOrNoSender().Path.Name);
                    done.Signal();
                });
                for (int round = 0; round < 3; round++)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        service.Feed(new QuoteEvent { Key = "TXF" + i, Value = round });
                    }
                }

                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal(10, actorOfKey.Count);
                foreach (var pair in actorOfKey)
                {
                    // Every key must have been handled on exactly one actor, the one GetActorName
                    // reports for it.
                    Assert.Equal(new[] { service.GetActorName(pair.Key) }, pair.Value.Distinct());
                }
            }
            finally
            {
                factory.DestroyDedicatedEventService(channel);
            }
        }

        [Fact]
        public void AnUnregisteredStepTaskRunsNoMore()
        {
            var factory = new AkkaDedicatedEventServiceFactory();
            string channel = "Steps_" + Guid.NewGuid().ToString("N");
            var service = factory.FetchDedicatedEventService(channel, 1, 1000, 20);
            int removedRuns = 0;
            var keptRuns = new CountdownEvent(3);
            Action<string, Dictionary<string, object>, Dictionary<string, object>> removed = (key, cache, shareCache) => Interlocked.Increment(ref removedRuns);
            try
            {
                // The task and the fed event give the service a key, so a step task has something
                // to run for.
                service.AddTask("quote", typeof(QuoteEvent), (key, value, cache, shareCache) => { });
                service.Feed(new QuoteEvent { Key = "TXF", DedicateTask = (key, value, cache, shareCache) => { } });
                // The step task is registered and then unregistered, so removedRuns must stay 0
                // while the kept task runs.
                service.RegisterStepTask(removed).UnregisterStepTask(removed)
                    .RegisterStepTask((key, cache, shareCache) => { if (keptRuns.CurrentCount > 0) keptRuns.Signal(); });

                Assert.True(keptRuns.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal(0, removedRuns);
            }
            finally
            {
                factory.DestroyDedicatedEventService(channel);
            }
        }

        [Fact]
        public void AStepTaskRunsOnceATickForEachKeyWhateverDedicatedTasksAreRegistered()
        {
            var factory = new AkkaDedicatedEventServiceFactory();
            string channel = "Ticks_" + Guid.NewGuid().ToString("N");
            var service = factory.FetchDedicatedEventService(channel, 1, 200, 2000);
            int runs = 0;
            var ran = new SemaphoreSlim(0);
            var handled = new ManualResetEventSlim();
            try
            {
                // No dedicated task: the key's cache comes from an event that carries its own task.
                service.Feed(new QuoteEvent { Key = "TXF", DedicateTask = (key, value, cache, shareCache) => { } });
                service.RegisterStepTask((key, cache, shareCache) => { Interlocked.Increment(ref runs); ran.Release(); });
                Assert.True(ran.Wait(TimeSpan.FromSeconds(10)));

                // Two dedicated tasks: the next tick still runs it once for the one key.
                service.AddTask("a", typeof(QuoteEvent), (key, value, cache, shareCache) => { })
                    .AddTask("b", typeof(QuoteEvent), (key, value, cache, shareCache) => { });
                Assert.True(ran.Wait(TimeSpan.FromSeconds(10)));
                // This event acts as a marker: once its task has run, the messages queued before
                // it have been handled and runs can be read.
                service.Feed(new QuoteEvent { Key = "TXF", DedicateTask = (key, value, cache, shareCache) => handled.Set() });
                Assert.True(handled.Wait(TimeSpan.FromSeconds(10)));
                // Two runs, one per tick, show the step task is not repeated for each of the two
                // registered tasks.
                Assert.Equal(2, runs);
            }
            finally
            {
                factory.DestroyDedicatedEventService(channel);
            }
        }
    }
}
