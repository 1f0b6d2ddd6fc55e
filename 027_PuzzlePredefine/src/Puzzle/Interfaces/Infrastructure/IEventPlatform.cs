/*
 * Publish and subscribe over Object payloads, either on the platform's own channel or on its
 * DefaultEventChannel. It also offers a keyed Request whose reply arrives through a callback, and
 * a Reply that answers a request event.
 */
using System;

namespace Puzzle.Interfaces.Infrastructure
{
    public interface IEventPlatform
    {
        Object DefaultEventChannel { get; }

        void Publish();
        void Publish(Object obj );
        void Subscribe(Action<Object> action);
        void Unsubscribe(Action<Object> action);

        void PublishByDefaultEventChanel(Object obj);
        void SubscribeByDefaultEventChanel(Action<Object> action);
        void UnsubscribeByDefaultEventChanel(Action<Object> action);

        bool Request(string key, Object reqData, Action<string, Object> actionReply);

        void Reply(Object reqEvent, Object obj);
    }
}
