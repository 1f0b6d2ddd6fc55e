/*
 * Three serializable exception types, whose default messages concern trading session
 * configuration, unrecognized calendar day key types and unsupported securities. Each has the
 * usual four constructors; the first two types prepend their fixed text to any message passed in,
 * and the third uses the message unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace Puzzle.Predefine.Exceptions
{
    [Serializable]
    public class TradingSessionMisConfigurationException : Exception, ISerializable
    {
        public TradingSessionMisConfigurationException()
            : base("Trading Session Miss Configuration")
        {
        }

        /// <summary>
        /// The text is joined with a colon and no space, so "X" becomes "Trading Session Miss
        /// Configuration:X".
        /// </summary>
        public TradingSessionMisConfigurationException(string message)
            : base("Trading Session Miss Configuration:" + message)
        {

        }

        public TradingSessionMisConfigurationException(string message, Exception inner)
            : base("Trading Session Miss Configuration:" + message, inner)
        {

        }

        /// <summary>
        /// Required for [Serializable] exceptions: the runtime calls this to rebuild the instance,
        /// message included, from serialized data.
        /// </summary>
        protected TradingSessionMisConfigurationException(SerializationInfo info,
                                                          StreamingContext context)
            : base(info, context)
        {

        }
    }

    [Serializable]
    public class UnknownPuzzleCalendarDayTypeException : Exception, ISerializable
    {
        public UnknownPuzzleCalendarDayTypeException()
            : base("Could not recognize Day Key Type")
        {
        }

        /// <summary>
        /// Same prefixing as in the type above: the stored message starts with the default text and
        /// a colon.
        /// </summary>
        public UnknownPuzzleCalendarDayTypeException(string message)
            : base("Could not recognize Day Key Type:" + message)
        {

        }

        public UnknownPuzzleCalendarDayTypeException(string message, Exception inner)
            : base("Could not recognize Day Key Type:" + message, inner)
        {

        }

        protected UnknownPuzzleCalendarDayTypeException(SerializationInfo info,
                                                        StreamingContext context)
            : base(info, context)
        {

        }
    }


    [Serializable]
    public class UnSupportSecurityTypeException : Exception, ISerializable
    {
        public UnSupportSecurityTypeException()
            : base("Could not support the security")
        {
        }

        /// <summary>
        /// Unlike the other two types, the given message replaces the default text entirely.
        /// </summary>
        public UnSupportSecurityTypeException(string message)
            : base(message)
        {

        }

        public UnSupportSecurityTypeException(string message, Exception inner)
            : base(message, inner)
        {

        }

        protected UnSupportSecurityTypeException(SerializationInfo info,
                                                 StreamingContext context)
            : base(info, context)
        {

        }
    }
}
