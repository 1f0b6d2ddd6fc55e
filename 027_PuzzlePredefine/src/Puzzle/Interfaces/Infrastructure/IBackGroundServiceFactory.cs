/*
 * Hands out IBackGroundService instances by channel name, optionally constrained to implementation
 * type T and given an OnError callback for error text.
 */
using System;

namespace Puzzle.Interfaces.Infrastructure
{
    public interface IBackGroundServiceFactory
    {
        IBackGroundService FetchBackGroundService<T>(string channel) where T : IBackGroundService;
        IBackGroundService FetchBackGroundService<T>(string channel , Action<string> OnError) where T : IBackGroundService;
        IBackGroundService FetchBackGroundService(string channel);
        IBackGroundService FetchBackGroundService(string channel, Action<string> OnError);
    }
}
