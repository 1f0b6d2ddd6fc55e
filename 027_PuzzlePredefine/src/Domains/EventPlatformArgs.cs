/*
 * Base message type for the event platform. It holds a sender, a channel Guid, a free-form Args
 * payload and a channel enum that can be set only once. Sender is fixed at construction, while
 * Guid can be reassigned later. SetChannel ignores every call after the first, which is how
 * derived types lock their channel.
 */
using Puzzle.Predefine.Enum;
using System;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// 用於 EventPlatform 的訊息傳遞，代表所有 EventPlatformArgs 的共同傳遞內容。
    /// </summary>
    public class EventPlatformArgs
    {
        protected object sender;
        /// <summary>
        /// 訊息發送者
        /// </summary>
        public object Sender
        {
            get
            {
                return sender;
            }
        }

        protected Guid guid;
        /// <summary>
        /// 訊息所屬通道
        /// </summary>
        public Guid Guid
        {
            get
            {
                return guid;
            }
            set
            {
                guid = value;
            }
        }

        /// <summary>
        /// 訊息內容，可自行定義與設置。
        /// </summary>
        public Object Args
        {
            get;
            set;
        }

        /// <summary>
        /// Tracks the first SetChannel separately from the value, because any enum value, including
        /// the default, may be the one chosen.
        /// </summary>
        private bool isChannelSetted;
        private EventPlatformChannelEnum eventPlatformChannel;
        public EventPlatformChannelEnum EventPlatformChannel
        {
            get
            {
                return eventPlatformChannel;
            }
        }

        /// <param name="sender">訊息發送者</param>
        /// <param name="guid">訊息所屬通道</param>
        public EventPlatformArgs(object sender, Guid guid = default(Guid))
        {
            this.sender = sender;
            this.guid = guid;
        }

        /// <summary>
        /// A second call returns at once even with a different value. Set the channel before
        /// handing the args to anything that calls SetChannel itself.
        /// </summary>
        public void SetChannel(EventPlatformChannelEnum eventPlatformChannel)
        {
            if (isChannelSetted)
            {
                return;
            }

            isChannelSetted = true;
            this.eventPlatformChannel = eventPlatformChannel;
        }
    }
}
