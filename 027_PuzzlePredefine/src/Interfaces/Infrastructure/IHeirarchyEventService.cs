/*
 * Extends IMassiveEventService with a named group. Parent tasks, sub-groups and step callbacks
 * register on it, keyed by event Type or sub-group name. Every add, delete and register method
 * returns the service itself, so calls can be chained. A sub-group is first allocated by name with
 * an actor count. Sub-tasks then attach a child handler that returns child-to-parent events,
 * together with the parent-side handler for those events.
 */
using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Infrastructure;

namespace Puzzle.Predefine.Interfaces.Infrastructure
{
    /// <summary>
    /// 层级分发服务，该RelayCenter将Parent的分发给Children,
    /// Children完成及如何任务，将完成的数据回传给Parent
    /// Parent完成后在告之子层完成了
    /// 子层沉默 等待下一任务到来
    /// 这个类，主要是这样的流程：
    /// RelyCenter    -------   Children
    /// 创建Step1        --->    
    ///                             <--- 仅回应创建成功
    /// 发出Step2Start      --->    通知子层，父层共有几层，继续等待真正的Step2事件
    ///                             <--- 发出Step2E1事件 ......
    /// 发出第一个Step2             --->    子层收到Step2事件段 开始工作
    /// 获取一个批次1   --->    发出请求批次的事件
    /// 处理批次1      <--- RelyCenter返回批次
    ///  .....              --->    子层收到批次， 开始工作
    ///  ....               <--- 发出请求批次的事件
    /// 返回Null 表示处理结束      --->    子层收到批次， 开始工作             
    /// 发出退出Step2      --->     子层检查已做了几个任务 < 父层任务    会告警
    /// 
    /// </summary>
    public interface IHeirarchyEventService:IMassiveEventService,IDisposable
    {
        string GroupName { get; }
        /// <summary>
        /// A getter-only error callback that takes a message string.
        /// </summary>
        Action<string> OnError { get; }
        /// <summary>
        /// The handler receives the event and two string-keyed dictionaries. DelTask takes the same
        /// Type and delegate shape, so removal names the same pair.
        /// </summary>
        IHeirarchyEventService AddTask(Type eventType, Action<EPHeirarchyEventBase, Dictionary<string, object>, Dictionary<string, object>> heirarchyTask);

        IHeirarchyEventService DelTask(Type eventType, Action<EPHeirarchyEventBase, Dictionary<string, object>, Dictionary<string, object>> heirarchyTask);
       
        /// <summary>
        /// numOfActor is an int count for the named sub-group. AddSubTask, DelSubTask and the
        /// sub-step methods refer to a sub-group by this same subGroupName.
        /// </summary>
        IHeirarchyEventService AllocateSubService(string       subGroupName, int numOfActor);

        /// <summary>
        /// heirarchySubTask returns a List of EPHeirarchyChildToParentEventBase.
        /// childToParentEventType and childToParentTask give the type and the parent-side handler
        /// for those results.
        /// </summary>
        IHeirarchyEventService AddSubTask(string              subGroupName, Type eventType,
                                          Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> heirarchySubTask,
                                          Type childToParentEventType,
                                          Action<EPHeirarchyEventBase, Dictionary<string, object>, Dictionary<string, object>> childToParentTask);

        /// <summary>
        /// Takes exactly the four arguments of AddSubTask, so a removal repeats the sub-group, both
        /// types and both delegates.
        /// </summary>
        IHeirarchyEventService DelSubTask(string              subGroupName, Type eventType,
                                          Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> heirarchySubTask,
                                          Type childToParentEventType,
                                          Action<EPHeirarchyEventBase, Dictionary<string, object>, Dictionary<string, object>> childToParentTask);

        IHeirarchyEventService DeleteAll();

        /// <summary>
        /// Step callbacks receive a string in place of an event object, plus the same two
        /// dictionaries used by task handlers.
        /// </summary>
        IHeirarchyEventService RegisterStepTask(Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask);

        IHeirarchyEventService UnregisterStepTask(Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask);

        /// <summary>
        /// The sub-group form of RegisterStepTask, with the same callback shape plus a
        /// subGroupName.
        /// </summary>
        IHeirarchyEventService RegisterSubStepTask(string subGroupName, Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask);

        IHeirarchyEventService UnregisterSubStepTask(string subGroupName, Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask);

        IHeirarchyEventService UnregisterAllStepTask();
    }
}
