using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;
using System;
using System.Collections.Generic;

namespace Puzzle.Infrastructure.EventPlatform.Akka
{
    /// <summary>
    /// Hands out one event platform per channel name, the same object to every module that fetches
    /// it, so what one publishes reaches all that subscribed. A channel of EventPlatformChannelEnum
    /// is the member's name, so Fetch(EventPlatformChannelEnum.OpenWidget) and Fetch("OpenWidget")
    /// are one channel. OnError is that of the fetch that created the channel.
    /// </summary>
    public class EventPlatformFactory : IEventPlatformFactory
    {
        internal const string DefaultChannel = "DefaultEventChannel";

        private readonly Dictionary<string, IEventPlatform> platforms = new Dictionary<string, IEventPlatform>();

        public IEventPlatform FetchEventPlatform(string channelString, Action<string> OnError)
        {
            lock (platforms)
            {
                if (!platforms.TryGetValue(channelString, out IEventPlatform platform))
                {
                    platform = new EventPlatform(channelString, this, OnError);
                    platforms.Add(channelString, platform);
                }
                return platform;
            }
        }

        public IEventPlatform FetchEventPlatform(string channelString)
            => FetchEventPlatform(channelString, null);

        public IEventPlatform FetchEventPlatform<T>(string channelString) where T : IEventPlatform
            => FetchEventPlatform(channelString, null);

        public IEventPlatform FetchEventPlatform<T>(string channelString, Action<string> OnError) where T : IEventPlatform
            => FetchEventPlatform(channelString, OnError);

        public IEventPlatform FetchEventPlatform(EventPlatformChannelEnum channel, Action<string> OnError)
            => FetchEventPlatform(channel.ToString(), OnError);

        public IEventPlatform FetchEventPlatform(EventPlatformChannelEnum channel)
            => FetchEventPlatform(channel.ToString(), null);

        public IEventPlatform FetchEventPlatform<T>(EventPlatformChannelEnum channel) where T : IEventPlatform
            => FetchEventPlatform(channel.ToString(), null);

        public IEventPlatform FetchEventPlatform<T>(EventPlatformChannelEnum channel, Action<string> OnError) where T : IEventPlatform
            => FetchEventPlatform(channel.ToString(), OnError);
    }
}
