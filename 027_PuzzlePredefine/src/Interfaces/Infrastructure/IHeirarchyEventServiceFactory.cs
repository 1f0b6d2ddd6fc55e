/*
 * Fetches an IHeirarchyEventService by handle name, optionally with registration args, an error
 * callback or a type argument T constrained to IHeirarchyEventService. It destroys one by the same
 * handle name.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using System;

namespace Puzzle.Predefine.Interfaces.Infrastructure
{
    /// <summary>
    /// 创建事件服务
    /// 注：本方法不要多次调用，后面创建的参数会自动覆盖
    /// </summary>
    public interface IHeirarchyEventServiceFactory
    {
        IHeirarchyEventService FetchHeirarchyEventService<T>(string handleName, EPHeirarchyServiceRegArgs args) where T : IHeirarchyEventService;
        IHeirarchyEventService FetchHeirarchyEventService<T>(string handleName, EPHeirarchyServiceRegArgs args, Action<string> OnError) where T : IHeirarchyEventService;
        IHeirarchyEventService FetchHeirarchyEventService(string handleName, EPHeirarchyServiceRegArgs args);
        IHeirarchyEventService FetchHeirarchyEventService(string handleName, EPHeirarchyServiceRegArgs args, Action<string> OnError);

        /// <summary>
        /// These overloads take no EPHeirarchyServiceRegArgs; one adds an OnError callback.
        /// </summary>
        IHeirarchyEventService FetchHeirarchyEventService(string handleName);
        IHeirarchyEventService FetchHeirarchyEventService(string handleName, Action<string> OnError);
        void DestroyHeirarchyEventService(string handleName);
    }
}
