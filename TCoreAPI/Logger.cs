/*
 * Forwards debug text and exceptions, each with its sender, to the framework's system logger at
 * the matching log level.
 */
using System;
using I4Framework;

namespace TCoreAPI
{
    /// <summary>
    /// Writes to the client's system log (I4Framework's SystemLogger).
    /// </summary>
    public static class Logger
    {
        public static void Debug(object sender, string message)
        {
            Func.SystemLogger(Define.LogStatus.Debug, sender, message);
        }

        public static void Exception(object sender, Exception ex)
        {
            // An exception becomes one entry: its message, a line break, then its stack trace.
            Func.SystemLogger(Define.LogStatus.Exception, sender, ex.Message + Environment.NewLine + ex.StackTrace);
        }
    }
}
