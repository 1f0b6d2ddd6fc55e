/*
 * Spreads dedicated events across a fixed pool of AkkaDedicatedEventActor instances created
 * through the handler's ActorSystem, so a given key is always handled by the same actor and its
 * per-key cache. Feed picks an actor from the key's hash modulo the pool size. FeedAll broadcasts
 * registration messages to every actor, so each keeps an identical task table and step-task list.
 * The cache helper methods forward to the actor's static helpers. Destroy, DestroyAsync and
 * Dispose stop the pool gracefully and clear the array, after which feeding is ignored.
 */
using Akka.Actor;
using CommonServiceLocator;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Interfaces.Infrastructure;

namespace Puzzle.Infrastructure.EventPlatform.Akka
{
    internal class AkkaDedicatedHandler : PuzzleActorHandler, IDedicatedEventService, IMassiveEventService, IDisposable
    {
        private IActorRef[] _actorRefs;
        private string _actorRootName;
        /// <summary>
        /// Starts as a no-op, but the constructor overwrites it, with null when the shorter
        /// overload is used.
        /// </summary>
        private Action<string> _onError = msg => { };
        private Puzzle.Interfaces.Infrastructure.IEventPlatformFactory _epFactory;
        private double _initDelayStepTask;
        private double _intervalStepTask;
        /// <summary>
        /// Guards the lazy factory lookup in FectchEventPlatformFactory.
        /// </summary>
        private readonly object lockObj = new object();

        public string HandlerName
        {
            get { return _actorRootName; }
        }

        public int NumOfActor
        {
            get
            {
                // The array is null once Destroy or DestroyAsync has run, so the count then reads
                // 0.
                if (_actorRefs == null)
                {
                    return 0;
                }
                return _actorRefs.Length;
            }
        }

        public double InitialDelayStepTask
        {
            get { return _initDelayStepTask; }
        }

        public double IntervalStepTask
        {
            get { return _intervalStepTask; }
        }

        public Action<string> OnError
        {
            get { return _onError; }
        }

        protected IActorRef[] ActorRefs
        {
            get { return _actorRefs; }
        }

        protected string ActorRootName
        {
            get { return _actorRootName; }
        }

        public AkkaDedicatedHandler(string handlerName, int numOfActor, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args) : this(handlerName, numOfActor, initDelayStepTask, intervalStepTask, args, null)
        {
        }

        /// <summary>
        /// A count of zero or less becomes 3. Actors are named root_index; for example, handler "h"
        /// with 3 actors gives h_0, h_1 and h_2, so two handlers with the same name collide in the
        /// same actor system.
        /// </summary>
        public AkkaDedicatedHandler(string handlerName, int numOfActor, double initDelayStepTask, double intervalStepTask, EPDedicatedServiceRegArgs args,Action<string> onError)
        {
            _onError = onError;
            _actorRootName = handlerName;

            _initDelayStepTask = initDelayStepTask;
            _intervalStepTask = intervalStepTask;
            if (numOfActor <= 0)
            {
                numOfActor = 3;
            }           
            _actorRefs = new IActorRef[numOfActor];
            for (int i = 0; i < numOfActor; i++)
            {
                // The timed constructor is used when there is something to pass; otherwise the
                // parameterless one gives the same result, with no registrations and no ticks.
                // Every actor receives the same args object and so starts with the same tasks.
                if (args != null || (initDelayStepTask >= 0 && intervalStepTask >= 0))
                {
                    ActorRefs[i] = ActorSystem.ActorOf(Props.Create(
                        () => new AkkaDedicatedEventActor(initDelayStepTask, intervalStepTask, args)), GetActorName(i));
                }
                else
                {
                    ActorRefs[i] = ActorSystem.ActorOf(Props.Create(typeof(AkkaDedicatedEventActor)), GetActorName(i));
                }
            }
        }
                
        /// <summary>
        /// Starts all graceful stops at once and then waits for them together; the array is cleared
        /// before the wait, so feeds during shutdown are dropped.
        /// </summary>
        protected async Task DestroyAsync(TimeSpan timeout)
        {
            _onError = null;
            if(_actorRefs == null)
            {
                return;
            }
            List<Task<bool>> tasks = new List<Task<bool>>();
            foreach (var actor in _actorRefs)
            {
                tasks.Add(actor.GracefulStop(timeout));
            }
            _actorRefs = null;
            await Task.WhenAll(tasks);

        }


        /// <summary>
        /// Stops actors one at a time and blocks on each, so the total wait can reach the timeout
        /// multiplied by the pool size.
        /// </summary>
        protected void Destroy(TimeSpan timeout)
        {
            _onError = null;
            if (_actorRefs == null)
            {
                return;
            }
            foreach (var actor in _actorRefs)
            {
                actor.GracefulStop(timeout).Wait();
            }
            _actorRefs = null;
        }

        private bool disposed = false;

        /// <summary>
        /// Only an explicit Dispose stops the actors, with a 5 second timeout each; the finalizer
        /// path only marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Destroy(TimeSpan.FromSeconds(5));
                }

                disposed = true;
            }
        }

        public void Dispose()
        {          
            Dispose(true);            
            GC.SuppressFinalize(this);
        }

        ~AkkaDedicatedHandler()
        {
            Dispose(false);
        }

        #region KeepObject
        /// <summary>
        /// These forward to the actor's static helpers, so code holding only the service can read
        /// and set cache entries inside tasks.
        /// </summary>
        public object GetCacheKeep(Dictionary<string, object> cache)
        {
            return AkkaDedicatedEventActor.GetCacheKeep(cache);
        }

        public void SetCacheKeep(Dictionary<string,object> cache, object keep)
        {
            AkkaDedicatedEventActor.SetCacheKeep(cache, keep);
        }

        public string[] GetKeysInTheActor(Dictionary<string, object> shareCache)
        {
            return AkkaDedicatedEventActor.GetKeysInTheActor(shareCache);
        }

        public bool IsDirty(Dictionary<string, object> cache)
        {
            return AkkaDedicatedEventActor.IsDirty(cache);
        }

        public void SetDirty(Dictionary<string, object> cache, bool dirty)
        {
            AkkaDedicatedEventActor.SetDirty(cache, dirty);
        }
        #endregion


        #region IDedicatedEventService

        private string GetActorName(int hashKey)
        {
            return ActorRootName + "_" + hashKey;
        }

        /// <summary>
        /// Makes the hash non-negative, then reduces it modulo the pool size; for example, hash -17
        /// with 3 actors becomes 17, and 17 % 3 gives index 2. int.MinValue stays negative after
        /// negation, and callers return null for a negative index.
        /// </summary>
        private int GetHashNumber(string key)
        {
            int hash = key.GetHashCode();
            if (hash < 0)
            {
                hash *= -1;
            }
            hash = hash % _actorRefs.Length;
            return hash;
        }

        private IActorRef GetActorRef(EPDedicatedEventBase ev)
        {
            int index = GetHashNumber(ev.Key);
            if (index < 0)
            {
                return null;
            }
            return _actorRefs[index];
        }

        /// <summary>
        /// Names the actor that Feed would pick for this key; it needs a live pool.
        /// </summary>
        public string GetActorName(string key)
        {
            int index = GetHashNumber(key);
            if (index < 0)
            {
                return null;
            }
            return GetActorName(index);
        }

        /// <summary>
        /// Broadcast so that whichever actor a key hashes to can run the task; each actor applies
        /// it when it reaches this message in its mailbox, and the same taskUID replaces the
        /// earlier entry.
        /// </summary>
        public IDedicatedEventService AddTask(string taskUID, Type eventType, Action<string, object, Dictionary<string, object>, Dictionary<string, object>> dedicateTask)
        {
            EPDedicatedServiceRegArgs args = new EPDedicatedServiceRegArgs(EPDedicatedServiceRegActionType.DedicatedTaskAddOrUpdate).Add(taskUID, eventType, dedicateTask);
            FeedAll(args);
            return this;
        }

        /// <summary>
        /// The actor's delete branch looks only at the unique ID; the type and delegate are just
        /// carried along.
        /// </summary>
        public IDedicatedEventService DelTask(string taskUID, Type eventType, Action<string, object, Dictionary<string, object>, Dictionary<string, object>> dedicateTask)
        {
            EPDedicatedServiceRegArgs args = new EPDedicatedServiceRegArgs(EPDedicatedServiceRegActionType.DedicatedTaskDelete).Add(taskUID, eventType, dedicateTask);
            FeedAll(args);
            return this;
        }

        public IDedicatedEventService DeleteAll()
        {
            EPDedicatedServiceRegArgs args = new EPDedicatedServiceRegArgs(EPDedicatedServiceRegActionType.DedicatedTaskDeleteAll);
            FeedAll(args);
            return this;
        }

        /// <summary>
        /// Each actor adds the delegate to its own list, so the step task runs on every tick of
        /// every actor, over that actor's keys only.
        /// </summary>
        public IDedicatedEventService RegisterStepTask(Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask)
        {
            EPDedicatedServiceRegArgs args = new EPDedicatedServiceRegArgs(EPDedicatedServiceRegActionType.StepTaskRegister).RegisterStepTask(stepTask);
            FeedAll(args);

            return this;
        }

        /// <summary>
        /// Removal uses delegate equality, so the same delegate given to RegisterStepTask must be
        /// passed.
        /// </summary>
        public IDedicatedEventService UnregisterStepTask(Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask)
        {
            EPDedicatedServiceRegArgs args = new EPDedicatedServiceRegArgs(EPDedicatedServiceRegActionType.StepTaskUnRegister).UnregisterStepTask(stepTask);
            FeedAll(args);
           
            return this;
        }

        public IDedicatedEventService UnregisterAllStepTask()
        {
            EPDedicatedServiceRegArgs args = new EPDedicatedServiceRegArgs(EPDedicatedServiceRegActionType.StepTaskUnRegisterAll).UnregisterAllStepTask();
            FeedAll(args);
            return this;
        }

        /// <summary>
        /// Sends the message to every non-null slot without checking its type.
        /// </summary>
        public void FeedAll(object ev)
        {
            if (_actorRefs == null || _actorRefs.Length == 0)
            { return; }
            for (int i = 0; i < _actorRefs.Length; i++)
            {
                var actor = _actorRefs[i];
                if (actor == null)
                {
                    continue;
                }
                actor.Tell(ev);
            }
        }

        /// <summary>
        /// Only an EPDedicatedEventBase with a non-null key is routed; anything else, or a feed
        /// after shutdown, is dropped silently.
        /// </summary>
        public void Feed(object obj)
        {
            if (obj is EPDedicatedEventBase ev)
            {
                if (ev == null || ev.Key == null || _actorRefs == null || _actorRefs.Length == 0)
                { return; }
                IActorRef actor = GetActorRef(ev);
                if (actor == null)
                {
                    return;
                }
                actor.Tell(ev);
            }
        }
        #endregion

        /// <summary>
        /// Looks the factory up through the service locator the first time and reuses it
        /// afterwards.
        /// </summary>
        protected Puzzle.Interfaces.Infrastructure.IEventPlatformFactory FectchEventPlatformFactory()
        {

            if (_epFactory == null)
            {
                lock (lockObj)
                {
                    _epFactory = ServiceLocator.Current.GetInstance<Puzzle.Interfaces.Infrastructure.IEventPlatformFactory>();
                }
            }
            return _epFactory;
        }
    }
}
