/*
 * Objects that carry a Guid channel id, read and set through methods.
 */
using System;

namespace Puzzle.Predefine.Interfaces
{
    public interface IChannelObject
    {
        Guid GetChannelId();
        void SetChannelId(Guid guid);
    }
}
