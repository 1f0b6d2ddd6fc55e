using Puzzle.Interfaces.Infrastructure;
using System;

namespace Puzzle.Infrastructure.EventPlatform.Akka
{
    /// <summary>
    /// One channel. Publish hands the object to every subscriber at once, on the publisher's thread
    /// and in the order they subscribed: the subscribers are views that touch their controls
    /// directly, and the publishers are views on the UI thread. A subscriber that throws is
    /// reported to OnError (else traced) and the rest still receive the object. Subscribing a
    /// handler twice delivers twice; each Unsubscribe removes one.
    /// </summary>
    internal class EventPlatform : IEventPlatform
    {
        private readonly string channel;
        private readonly EventPlatformFactory factory;
        private readonly Action<string> onError;
        private readonly object sync = new object();
        private Action<object> subscribers;

        public EventPlatform(string channel, EventPlatformFactory factory, Action<string> onError)
        {
            this.channel = channel;
            this.factory = factory;
            this.onError = onError;
        }

        /// <summary>
        /// The name of the channel that the ...ByDefaultEventChanel methods use, shared by all.
        /// </summary>
        public object DefaultEventChannel
        {
            get { return EventPlatformFactory.DefaultChannel; }
        }

        public void Publish()
        {
            Publish(null);
        }

        public void Publish(object obj)
        {
            Action<object> targets;
            lock (sync)
            {
                targets = subscribers;
            }
            if (targets == null)
            {
                return;
            }
            foreach (Action<object> subscriber in targets.GetInvocationList())
            {
                try
                {
                    subscriber(obj);
                }
                catch (Exception ex)
                {
                    string message = "[EventPlatform] " + channel + ": " + ex.Message + Environment.NewLine + ex.StackTrace;
                    if (onError != null)
                    {
                        onError(message);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine(message);
                    }
                }
            }
        }

        public void Subscribe(Action<object> action)
        {
            lock (sync)
            {
                subscribers += action;
            }
        }

        public void Unsubscribe(Action<object> action)
        {
            lock (sync)
            {
                subscribers -= action;
            }
        }

        public void PublishByDefaultEventChanel(object obj)
        {
            factory.FetchEventPlatform(EventPlatformFactory.DefaultChannel).Publish(obj);
        }

        public void SubscribeByDefaultEventChanel(Action<object> action)
        {
            factory.FetchEventPlatform(EventPlatformFactory.DefaultChannel).Subscribe(action);
        }

        public void UnsubscribeByDefaultEventChanel(Action<object> action)
        {
            factory.FetchEventPlatform(EventPlatformFactory.DefaultChannel).Unsubscribe(action);
        }

        /// <summary>
        /// No part asks or answers a request on a channel; they publish and subscribe.
        /// </summary>
        public bool Request(string key, object reqData, Action<string, object> actionReply)
        {
            throw new NotSupportedException("Request is not supported by this event platform.");
        }

        public void Reply(object reqEvent, object obj)
        {
            throw new NotSupportedException("Reply is not supported by this event platform.");
        }
    }
}
