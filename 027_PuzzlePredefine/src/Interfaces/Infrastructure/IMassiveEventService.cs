/*
 * A minimal disposable contract that accepts input of any type through one object-typed Feed.
 */
using System;

namespace Puzzle.Predefine.Interfaces.Infrastructure
{
    /// <summary>
    /// 层级分发服务，该RelayCenter将Parent的分发给Children,
    /// Children完成及如何任务，将完成的数据回传给Parent
    /// Parent完成后在告之子层完成了
    /// </summary>
    public interface IMassiveEventService:IDisposable
    {
        void               Feed(object ev);
    }
}
