/*
 * Holds one string in a settable Value property without change notification.
 */
using System;

namespace PositionModule.DataStruct
{
    public class StringItems
    {
        public String Value { get; set; }
    }
}
