/*
 * Generic factory returning a T handler for a channel, optionally with OnError.
 */
using System;

namespace Puzzle.Interfaces.Infrastructure
{
    public interface IEventHandlerFactory<T>
    {
        T FetchEventHandler(string channel);
        T FetchEventHandler(string channel, Action<string> OnError);
    }

}
