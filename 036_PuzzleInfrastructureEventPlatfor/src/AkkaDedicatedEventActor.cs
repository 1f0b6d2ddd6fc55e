/*
 * Runs dedicated event handling inside one Akka actor that keeps a private cache for each event
 * key plus one share cache, so all work on a given key happens inside a single actor's message
 * handling. Registration messages either edit a table of dedicated tasks keyed by unique ID or add
 * and remove step-task delegates. An event message runs its own attached task with the key's
 * cache, or else the first registered task whose event type matches. When both step-task timings
 * are non-negative, PreStart schedules a repeating EPBackGroundTaskExec to this actor, each tick
 * runs the step tasks over every cached key, and PostStop cancels that schedule. The static
 * helpers read and write fixed entries in the cache dictionaries handed to tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Akka.Actor;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Diagnostic;
using Puzzle.Predefine.Domains.Infrastructure;

namespace Puzzle.Infrastructure.EventPlatform.Akka
{
    /// <summary>
    /// Each instance holds its own caches and task table, and they are only changed in the
    /// constructor and in message handling, with no locking.
    /// </summary>
    public class AkkaDedicatedEventActor : MasterActorBase
    {
        /// <summary>
        /// Passing -1 for both timings makes StartStepTask refuse to schedule, so an actor built
        /// this way never gets background ticks and starts with no registrations.
        /// </summary>
        public AkkaDedicatedEventActor() : this(-1, -1, null) { }

        /// <summary>
        /// Timings are milliseconds and are used later by PreStart; regArgs is applied at once, so
        /// whatever it registers is in place before the first message, and a null regArgs leaves
        /// the actor empty.
        /// </summary>
        public AkkaDedicatedEventActor(double initDelayStepTask,
            double intervalStepTask, EPDedicatedServiceRegArgs regArgs) : base(PuzzleActorHandler.DiagnosticActorRef, false, 1000, 5000)
        {
            
            _initDelayStepTask = initDelayStepTask;
            _intervalStepTask = intervalStepTask;
            UpdateServiceElements(regArgs);
        }

        /// <summary>
        /// Returns the key array that FetchCache stores in the share cache; null when the cache is
        /// null, no key has been seen yet, or the entry is not a string array. FetchCache replaces
        /// the array with a new one rather than growing it, so an array a caller already holds does
        /// not change.
        /// </summary>
        public static string[] GetKeysInTheActor(Dictionary<string, object> shareCache)
        {
            if(shareCache == null || !shareCache.ContainsKey(PuzzleConstant.DedicateServiceShareCache_Keys))
            {
                return null;
            }
            if (shareCache[PuzzleConstant.DedicateServiceShareCache_Keys] is string[] target)
            {
                return target;
            }
            return null;
        }

        /// <summary>
        /// A null cache, a missing entry or a non-bool value all read as false, so a flag that was
        /// never set counts as clean.
        /// </summary>
        public static bool IsDirty(Dictionary<string, object> cache)
        {
            if (cache == null || !cache.ContainsKey(PuzzleConstant.DedicateServiceCache_IsDirty))
            {
                return false;
            }
            if(cache[PuzzleConstant.DedicateServiceCache_IsDirty] is bool dirty)
            {
                return dirty;
            }
            return false;
        }

        /// <summary>
        /// Adds the flag on first use and overwrites it afterwards; a null cache is ignored.
        /// </summary>
        public static void SetDirty(Dictionary<string, object> cache, bool dirty)
        {
            if (cache == null)
            {
                return;
            }
            if (!cache.ContainsKey(PuzzleConstant.DedicateServiceCache_IsDirty))
            {
                cache.Add(PuzzleConstant.DedicateServiceCache_IsDirty, dirty);
                return;
            }
            cache[PuzzleConstant.DedicateServiceCache_IsDirty] = dirty;
        }

        /// <summary>
        /// Returns the object a task stored under the keep entry, or null when the cache is null or
        /// nothing was stored, so a stored null and a missing entry look the same.
        /// </summary>
        public static object GetCacheKeep(Dictionary<string, object> cache)
        {
            if (cache == null || !cache.ContainsKey(PuzzleConstant.DedicateServiceCache_Keep))
            {
                return null;
            }
            return cache[PuzzleConstant.DedicateServiceCache_Keep];
        }

        /// <summary>
        /// Same add-or-overwrite rule as SetDirty, for an object kept between calls for the same
        /// key.
        /// </summary>
        public static void SetCacheKeep(Dictionary<string, object> cache, object keep)
        {
            if (cache == null)
            {
                return;
            }
            if (!cache.ContainsKey(PuzzleConstant.DedicateServiceCache_Keep))
            {
                cache.Add(PuzzleConstant.DedicateServiceCache_Keep, keep);
                return;
            }
            cache[PuzzleConstant.DedicateServiceCache_Keep] = keep;
        }


        /// <summary>
        /// Per-key caches, created lazily by FetchCache and never removed here, so every key this
        /// actor has seen is visited on each step-task tick.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> _caches = new Dictionary<string, Dictionary<string, object>>();
        /// <summary>
        /// Passed to every task on this actor; FetchCache keeps its key-list entry in step with
        /// _caches.
        /// </summary>
        private Dictionary<string, object> _shareCaches = new Dictionary<string, object>();

        private double _initDelayStepTask;
        private double _intervalStepTask;
        /// <summary>
        /// Array copy of the _registeredTask values, rebuilt after each registration change and
        /// scanned in order for events that carry no task of their own.
        /// </summary>
        private EPDedicatedTaskRegElement[] _serviceElements;
        /// <summary>
        /// Multicast delegate of all step tasks; null when none are registered, which makes a tick
        /// do nothing.
        /// </summary>
        private Action<string, Dictionary<string, object>, Dictionary<string, object>> _stepTask;
        private readonly Dictionary<string, EPDedicatedTaskRegElement> _registeredTask = new Dictionary<string, EPDedicatedTaskRegElement>();

        /// <summary>
        /// Handle for the repeating tick; null means no schedule is active.
        /// </summary>
        private ICancelable cancelableExecute = null;

        protected override void PostStop()
        {
            base.PostStop();
            // Cancels the repeating tick so the scheduler stops sending to this actor once it has
            // stopped.
            StopStepTask();
        }

        protected override void PreStart()
        {
            base.PreStart();
            // Uses the timings stored by the constructor; negative values leave the actor without
            // ticks.
            StartStepTask(_initDelayStepTask, _intervalStepTask);
        }

        /// <summary>
        /// Returns true only if a schedule was active and has now been cancelled; a second call
        /// just returns false.
        /// </summary>
        protected bool StopStepTask()
        {
            if(cancelableExecute != null)
            {
                cancelableExecute.Cancel();
                cancelableExecute = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Either value being negative returns false with nothing scheduled; an active schedule
        /// returns true and is kept, so new timings take effect only after StopStepTask. Example:
        /// 1000 and 500 send the first tick after one second, then one every half second.
        /// </summary>
        protected bool StartStepTask(double initDelay, double interval)
        {
            if (initDelay < 0 || interval < 0)
            {
                return false;
            }
            if(cancelableExecute != null)
            {
                return true;
            }
            // The Cancelable is given to the scheduler so StopStepTask can end the repetition.
            cancelableExecute = new Cancelable(Context.System.Scheduler);
            Context.System.Scheduler.ScheduleTellRepeatedly(TimeSpan.FromMilliseconds(initDelay), TimeSpan.FromMilliseconds(interval),
                Self, new EPBackGroundTaskExec(), Self, cancelableExecute);
            return true;
        }

        /// <summary>
        /// Delete drops the listed IDs that exist, DeleteAll empties the table, and any other
        /// action type is treated as add-or-update, so a repeated DedicateTaskUniqueID replaces the
        /// earlier entry. Elements that are not EPDedicatedTaskRegElement are skipped.
        /// </summary>
        protected void UpdateDedicatedTasks(EPDedicatedServiceRegBase[] elementsBases,
            EPDedicatedServiceRegActionType actionType)
        {
            
            if(EPDedicatedServiceRegActionType.DedicatedTaskDelete.Equals(actionType))
            {
                foreach(EPDedicatedServiceRegBase element in elementsBases)
                {
                    if(element is EPDedicatedTaskRegElement reg)
                    {
                        if (_registeredTask.ContainsKey(reg.DedicateTaskUniqueID))
                        {
                            _registeredTask.Remove(reg.DedicateTaskUniqueID);
                        }
                    }
                }                
            }
            else if(EPDedicatedServiceRegActionType.DedicatedTaskDeleteAll.Equals(actionType))
            {
                _registeredTask.Clear();
            }
            else
            {
                foreach (EPDedicatedServiceRegBase element in elementsBases)
                {
                    if (element is EPDedicatedTaskRegElement reg)
                    {
                        if (_registeredTask.ContainsKey(reg.DedicateTaskUniqueID))
                        {
                            _registeredTask[reg.DedicateTaskUniqueID] = reg;
                        }
                        else
                        {
                            _registeredTask.Add(reg.DedicateTaskUniqueID, reg);
                        }
                    }
                } 

            }
            // Rebuilt after every branch so OnReceived scans the current table; when two tasks
            // share an event type, only the one met first in this array runs.
            _serviceElements = _registeredTask.Values.ToArray();
            
        }

        /// <summary>
        /// Step tasks are combined into one multicast delegate: registering the same delegate twice
        /// makes it run twice per key per tick, and unregistering removes one occurrence. Action
        /// types other than these three change nothing.
        /// </summary>
        protected void UpdateStepTask(EPDedicatedServiceRegBase[] elementsBases,
            EPDedicatedServiceRegActionType actionType)
        {
            
            if (EPDedicatedServiceRegActionType.StepTaskRegister.Equals(actionType))
            {
                foreach (var element in elementsBases)
                {
                    if (element is EPStepTaskRegElement reg)
                    {
                        _stepTask += reg.StepTask;
                    }
                }
            }
            else if(EPDedicatedServiceRegActionType.StepTaskUnRegister.Equals(actionType))
            {
                foreach (var element in elementsBases)
                {
                    if (element is EPStepTaskRegElement reg)
                    {
                        _stepTask -= reg.StepTask;
                    }
                }                
            }
            else if(EPDedicatedServiceRegActionType.StepTaskUnRegisterAll.Equals(actionType))
            {
                _stepTask = null;
            }
            
        }

        /// <summary>
        /// Routes args by their action family; null args and args of neither family are ignored.
        /// </summary>
        protected void UpdateServiceElements(
            EPDedicatedServiceRegArgs args)
        {
            if (args != null)
            {
                if (args.IsDedicatedTaskActionType())
                {
                    UpdateDedicatedTasks(args.ToElements(), args.ActionType);
                }
                else if (args.IsStepTaskActionType())
                {
                    UpdateStepTask(args.ToElements(), args.ActionType);
                }
            }
        }

        /// <summary>
        /// Returns the cache for a key, creating it the first time the key is seen. Each creation
        /// also stores a new array of all known keys in the share cache, so tasks can list keys
        /// through GetKeysInTheActor; for example, keys "a" then "b" leave an array holding both.
        /// </summary>
        protected Dictionary<string, object> FetchCache(string key)
        {
            Dictionary<string, object> ob;
            if (_caches.ContainsKey(key))
            {
                ob = _caches[key];
            }
            else
            {
                ob = new Dictionary<string, object>();
                _caches.Add(key, ob);
                if (_shareCaches.ContainsKey(PuzzleConstant.DedicateServiceShareCache_Keys))
                {
                    _shareCaches[PuzzleConstant.DedicateServiceShareCache_Keys] = _caches.Keys.ToArray();
                }
                else
                {
                    _shareCaches.Add(PuzzleConstant.DedicateServiceShareCache_Keys, _caches.Keys.ToArray());
                }
            }
            return ob;
        }
        
        protected override void OnReceived(object obj)
        {
            try
            {
                if (obj is EPDedicatedServiceRegArgs args)
                {
                    UpdateServiceElements(args);
                }
                else if (obj is EPDedicatedEventBase evt)
                {
                    // An event carrying its own task gets the key's cache, created if needed, and
                    // the share cache.
                    if (evt.DedicateTask != null)
                    {
                        var cache = FetchCache(evt.Key);
                        evt.DedicateTask.Invoke(evt.Key, evt.Value, cache, _shareCaches);
                    }
                    else if (obj != null)
                    {
                        // Otherwise the event's exact runtime type is matched against the
                        // registered tasks and the first match runs with null for both caches, so
                        // the cache helpers return defaults and store nothing for such tasks. An
                        // event that matches nothing is dropped.
                        if (_serviceElements != null)
                        {
                            for (int i = 0; i < _serviceElements.Length; i++)
                            {
                                if (_serviceElements[i].DedicatedEventType == obj.GetType())
                                {
                                    _serviceElements[i].DedicateTask.Invoke(evt.Key, evt.Value, null, null);
                                    break;
                                }
                            }
                        }
                    }                    
                }
                else if (obj is EPBackGroundTaskExec)
                {
                    // Step tasks are called once a tick with each cached key, its cache and the
                    // share cache, whatever dedicated tasks are registered.
                    if (_stepTask != null)
                    {
                        foreach (var item in _caches)
                        {
                            _stepTask(item.Key, item.Value, _shareCaches);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from a task is written to trace output and swallowed, so the actor
                // goes on with later messages; during a tick, the keys after the failing one are
                // skipped for that tick.
                System.Diagnostics.Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);

            }
        }

        /// <summary>
        /// Reports this actor's queued message count and the base class's elapsed-time report,
        /// keyed by the actor path; Union drops duplicate lines. A root path has no parent, so
        /// Parent falls back to an empty string.
        /// </summary>
        protected override void ExecDiagnosticTask(EPDiagnosticTaskExec taskObj)
        {
            int numOfMessages = GetNumberOfMessages();
            var statmentEntity = new EPDiagnosticStatement()
            {
                DiagnosticGroup = Puzzle.Predefine.Enum.Diagnostic.DiagnosticStatmentGroup.EventPlatform,
                UpdateDateTime = DateTime.Now,
                Key = Self.Path.ToString(),
                Parent = Self.Path.Parent == null ? string.Empty : Self.Path.Parent.ToString(),
                Content = new string[]{ "No.Messages:" + numOfMessages}.Union(GetTaskExecElapseReport()).ToArray()              
            };
            SendStatement(statmentEntity);
        }
    }
}
