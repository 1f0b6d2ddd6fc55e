using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;
using static I4Framework.Define;

namespace I4Framework
{
    /// <summary>
    /// The system log, written with NLog. An NLog.config beside the program takes over; without one
    /// the lines go to AppGlobalRootPath\Logs\I4Framework_&lt;date&gt;.log. The logger is named after the
    /// sender's type, and the level follows the LogStatus name (error, fail, exception: Error;
    /// fatal, critical: Fatal; warn: Warn; debug: Debug; trace: Trace; the rest Info).
    /// </summary>
    public static partial class Func
    {
        private static readonly object logSync = new object();
        private static bool logConfigured;

        public static void SystemLogger(LogStatus status, object sender, string message)
        {
            try
            {
                Logger(sender).Log(LevelOf(status), "[" + status + "] " + message);
            }
            catch (Exception)
            {
                // A log line that cannot be written is dropped; logging never breaks the caller.
            }
        }

        public static void SystemLogger(LogStatus status, object sender, string[] messages)
        {
            SystemLogger(status, sender, messages == null ? "" : string.Join(Environment.NewLine, messages));
        }

        public static void SystemLogger(LogStatus status, string message)
        {
            SystemLogger(status, null, message);
        }

        public static void SystemLogger(object sender, string message)
        {
            SystemLogger(LogStatus.INFO, sender, message);
        }

        internal static LogLevel LevelOf(LogStatus status)
        {
            string name = status.ToString().ToUpperInvariant();
            if (name.Contains("FATAL") || name.Contains("CRITICAL")) return LogLevel.Fatal;
            if (name.Contains("ERR") || name.Contains("FAIL") || name.Contains("EXCEPTION") || name == "錯誤") return LogLevel.Error;
            if (name.Contains("WARN")) return LogLevel.Warn;
            if (name.Contains("DEBUG") || name.Contains("DBG") || name.Contains("DEBG")) return LogLevel.Debug;
            if (name.Contains("TRACE") || name == "忽略") return LogLevel.Trace;
            return LogLevel.Info;
        }

        private static Logger Logger(object sender)
        {
            lock (logSync)
            {
                if (!logConfigured)
                {
                    logConfigured = true;
                    if (LogManager.Configuration == null)
                    {
                        // The folder is looked up at each write: the host may set Prop's folders
                        // after the first line was logged.
                        NLog.LayoutRenderers.LayoutRenderer.Register("i4f-logs", e => Path.Combine(Prop.AppGlobalRootPath, "Logs"));
                        LoggingConfiguration config = new LoggingConfiguration();
                        FileTarget file = new FileTarget("file")
                        {
                            FileName = "${i4f-logs}" + Path.DirectorySeparatorChar + "I4Framework_${shortdate}.log",
                            Layout = "${longdate} ${level:uppercase=true} ${logger} ${message}"
                        };
                        config.AddRule(LogLevel.Trace, LogLevel.Fatal, file);
                        LogManager.Configuration = config;
                    }
                }
            }
            Type type = sender as Type ?? sender?.GetType();
            return LogManager.GetLogger(type == null ? "I4Framework" : type.FullName);
        }
    }
}
