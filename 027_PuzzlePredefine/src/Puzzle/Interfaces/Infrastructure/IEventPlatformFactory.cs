/*
 * Fetches an IEventPlatform by channel, named either by string or by an EventPlatformChannelEnum
 * member, with an optional OnError callback and an optional implementation type T; the two ways of
 * naming a channel give eight overloads.
 */
using Puzzle.Predefine.Enum;
using System;

namespace Puzzle.Interfaces.Infrastructure
{
    public interface IEventPlatformFactory
    {
        IEventPlatform FetchEventPlatform<T>(string channelString) where T : IEventPlatform;
        IEventPlatform FetchEventPlatform<T>(string channelString, Action<string> OnError) where T : IEventPlatform;
        IEventPlatform FetchEventPlatform(string channelString, Action<string> OnError);
        IEventPlatform FetchEventPlatform(string channelString);


        /// <summary>
        /// These enum overloads mirror the four string ones above, one for one.
        /// </summary>
        IEventPlatform FetchEventPlatform<T>(EventPlatformChannelEnum channel) where T : IEventPlatform;
        IEventPlatform FetchEventPlatform<T>(EventPlatformChannelEnum channel, Action<string> OnError) where T : IEventPlatform;
        IEventPlatform FetchEventPlatform(EventPlatformChannelEnum channel, Action<string> OnError);
        IEventPlatform FetchEventPlatform(EventPlatformChannelEnum channel);
    }
}
