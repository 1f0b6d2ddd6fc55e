/*
 * Builds one registration: the action type is fixed at construction, and each adding call appends
 * an element to a private list that ToElements hands out as an array. Task elements carry an ID,
 * event type and delegate, step-task elements only a delegate, and both derive from one empty base
 * so a single list holds them. Nothing here checks that the added elements fit ActionType, so what
 * an element means is read from ActionType.
 */
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Infrastructure
{
    /// <summary>
    /// One registration that a dedicated event service hands to its actors: an action type and the
    /// task or step-task elements it applies to. The adding methods return this, so calls chain.
    /// </summary>
    public class EPDedicatedServiceRegArgs
    {
        /// <summary>
        /// Elements stay in the order added, and duplicates are kept.
        /// </summary>
        private readonly List<EPDedicatedServiceRegBase> elements = new List<EPDedicatedServiceRegBase>();

        public EPDedicatedServiceRegArgs(EPDedicatedServiceRegActionType actionType)
        {
            ActionType = actionType;
        }

        public EPDedicatedServiceRegActionType ActionType { get; }

        /// <summary>
        /// Appends without checking for a null delegate or a taskUID already in the list.
        /// </summary>
        public EPDedicatedServiceRegArgs Add(string taskUID, Type eventType, Action<string, object, Dictionary<string, object>, Dictionary<string, object>> dedicateTask)
        {
            elements.Add(new EPDedicatedTaskRegElement(taskUID, eventType, dedicateTask));
            return this;
        }

        public EPDedicatedServiceRegArgs RegisterStepTask(Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask)
        {
            elements.Add(new EPStepTaskRegElement(stepTask));
            return this;
        }

        /// <summary>
        /// Adds the same kind of element as RegisterStepTask; only ActionType tells a removal from
        /// a registration.
        /// </summary>
        public EPDedicatedServiceRegArgs UnregisterStepTask(Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask)
        {
            elements.Add(new EPStepTaskRegElement(stepTask));
            return this;
        }

        /// <summary>
        /// Removing all step tasks names none, so nothing is added.
        /// </summary>
        public EPDedicatedServiceRegArgs UnregisterAllStepTask()
        {
            return this;
        }

        /// <summary>
        /// True for the three dedicated-task action types; for any other value this returns false.
        /// </summary>
        public bool IsDedicatedTaskActionType()
        {
            return ActionType == EPDedicatedServiceRegActionType.DedicatedTaskAddOrUpdate
                || ActionType == EPDedicatedServiceRegActionType.DedicatedTaskDelete
                || ActionType == EPDedicatedServiceRegActionType.DedicatedTaskDeleteAll;
        }

        /// <summary>
        /// True for the three step-task action types; a dedicated-task type makes this false and
        /// IsDedicatedTaskActionType true.
        /// </summary>
        public bool IsStepTaskActionType()
        {
            return ActionType == EPDedicatedServiceRegActionType.StepTaskRegister
                || ActionType == EPDedicatedServiceRegActionType.StepTaskUnRegister
                || ActionType == EPDedicatedServiceRegActionType.StepTaskUnRegisterAll;
        }

        /// <summary>
        /// List.ToArray makes a new array on each call, so elements added later do not show up in
        /// an array already returned.
        /// </summary>
        public EPDedicatedServiceRegBase[] ToElements()
        {
            return elements.ToArray();
        }
    }

    /// <summary>
    /// An empty base that lets one list hold both element kinds; a reader tells them apart by
    /// testing the type.
    /// </summary>
    public abstract class EPDedicatedServiceRegBase
    {
    }

    /// <summary>
    /// A task that handles events of one type, known by its unique ID.
    /// </summary>
    public class EPDedicatedTaskRegElement : EPDedicatedServiceRegBase
    {
        public EPDedicatedTaskRegElement(string dedicateTaskUniqueID, Type dedicatedEventType, Action<string, object, Dictionary<string, object>, Dictionary<string, object>> dedicateTask)
        {
            DedicateTaskUniqueID = dedicateTaskUniqueID;
            DedicatedEventType = dedicatedEventType;
            DedicateTask = dedicateTask;
        }

        public string DedicateTaskUniqueID { get; }

        public Type DedicatedEventType { get; }

        public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; }
    }

    /// <summary>
    /// Unlike EPDedicatedTaskRegElement, this has no ID or event type; the delegate itself is the
    /// only thing that identifies the step task.
    /// </summary>
    public class EPStepTaskRegElement : EPDedicatedServiceRegBase
    {
        public EPStepTaskRegElement(Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask)
        {
            StepTask = stepTask;
        }

        public Action<string, Dictionary<string, object>, Dictionary<string, object>> StepTask { get; }
    }
}
