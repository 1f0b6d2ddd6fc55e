using I4Framework;
using NLog;
using NLog.Config;
using NLog.Targets;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Puzzle.Infrastructure
{
    /// <summary>
    /// The log of one CommonLogsTypeEnum, written with NLog (its own LogFactory, apart from
    /// I4Framework's log): lines without an account go to SystemLogFilePath, lines with one to
    /// AccountLogFilePath, by default AppGlobalRootPath\Logs\Puzzle_&lt;type&gt;.log and
    /// Puzzle_&lt;type&gt;_Account.log. A line reads
    /// "MM-dd HH:mm:ss.ffff|[thread] name LEVEL source (member:line) - message", the source being
    /// the calling file's name or the sender's type; an account line starts its message with [account].
    /// </summary>
    public class CommonLogs : ICommonLogs
    {
        /// <summary>
        /// A LogFactory of its own keeps this configuration apart from the process-wide LogManager
        /// setup, and lets Export flush only this instance's targets.
        /// </summary>
        private readonly LogFactory logFactory = new LogFactory();
        private readonly FileTarget systemTarget;
        private readonly FileTarget accountTarget;
        private readonly Logger systemLogger;
        private readonly Logger accountLogger;
        private string systemLogFilePath;
        private string accountLogFilePath;

        public CommonLogs(CommonLogsTypeEnum commonLogsType)
        {
            string folder = Path.Combine(Prop.AppGlobalRootPath, "Logs");
            // Only the date comes from NLog; the thread, level, source and call site are already
            // in the message that Write formats, and the backslashes escape the colons inside the
            // date format option.
            const string layout = @"${date:format=MM-dd HH\:mm\:ss.ffff}|${message}";
            systemTarget = new FileTarget("system") { Layout = layout };
            accountTarget = new FileTarget("account") { Layout = layout };
            // These go through the property setters, not the fields, so the targets receive their
            // FileName; this must follow the target creation above, because the setters write to
            // the targets.
            SystemLogFilePath = Path.Combine(folder, "Puzzle_" + commonLogsType + ".log");
            AccountLogFilePath = Path.Combine(folder, "Puzzle_" + commonLogsType + "_Account.log");
            LoggingConfiguration config = new LoggingConfiguration(logFactory);
            // Each rule matches only the logger with that exact name, for every level from Trace
            // through Fatal, so nothing is filtered out and each line reaches only its own file.
            config.AddRule(LogLevel.Trace, LogLevel.Fatal, systemTarget, "system");
            config.AddRule(LogLevel.Trace, LogLevel.Fatal, accountTarget, "account");
            logFactory.Configuration = config;
            systemLogger = logFactory.GetLogger("system");
            accountLogger = logFactory.GetLogger("account");
        }

        /// <summary>
        /// Setting the path also retargets the FileTarget, so later lines go to the new file;
        /// Export reads the current path only, so lines written before a change are not exported.
        /// </summary>
        public string SystemLogFilePath
        {
            get { return systemLogFilePath; }
            set { systemLogFilePath = value; systemTarget.FileName = value; }
        }

        public string AccountLogFilePath
        {
            get { return accountLogFilePath; }
            set { accountLogFilePath = value; accountTarget.FileName = value; }
        }

        public void RunAt(string message = "", [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Info, null, "RunAt:" + message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Start([CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Info, null, "Start", SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void End([CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Info, null, "End", SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Trace(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Trace, null, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        /// <summary>
        /// Overloads differ only by an extra leading string: a call with one string goes to the
        /// system log, and a call with two strings treats the first as the account and goes to the
        /// account log.
        /// </summary>
        public void Trace(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Trace, account, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Debug(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Debug, null, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        /// <summary>
        /// A string first argument binds to the account overload instead, since string is a better
        /// match than object, so this overload serves non-string senders; a null sender leaves the
        /// source column empty.
        /// </summary>
        public void Debug(object sender, string message)
            => Write(LogLevel.Debug, null, message, sender?.GetType().Name, "", 0);

        public void Debug(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Debug, account, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Info(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Info, null, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Info(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Info, account, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Warn(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Warn, null, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Warn(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Warn, account, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Error(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Error, null, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Error(object sender, string message)
            => Write(LogLevel.Error, null, message, sender?.GetType().Name, "", 0);

        /// <summary>
        /// Exception.ToString supplies type, message and stack trace; a null exception logs an
        /// empty message.
        /// </summary>
        public void Error(object sender, Exception exception)
            => Write(LogLevel.Error, null, exception?.ToString(), sender?.GetType().Name, "", 0);

        public void Error(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Error, account, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        /// <summary>
        /// Concatenation uses the exception's ToString, and a null exception leaves only the
        /// trailing newline after the message.
        /// </summary>
        public void Error(string message, Exception exception, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Error, null, message + Environment.NewLine + exception, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Error(string account, string message, Exception exception, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Error, account, message + Environment.NewLine + exception, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Fatal(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Fatal, null, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Fatal(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Fatal, account, message, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Fatal(string message, Exception exception, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Fatal, null, message + Environment.NewLine + exception, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        public void Fatal(string account, string message, Exception exception, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
            => Write(LogLevel.Fatal, account, message + Environment.NewLine + exception, SourceOf(callerFilePath), callerMemberName, callerLineNumber);

        /// <summary>
        /// Copies the system log to path\targetFile.
        /// </summary>
        public void ExportSystemLog(string path, string targetFile)
        {
            // Every line is kept.
            Export(SystemLogFilePath, path, targetFile, line => true);
        }

        /// <summary>
        /// Copies the account log's lines of account to path\targetFile.
        /// </summary>
        public void ExportAccountLog(string path, string account, string targetFile)
        {
            // A plain substring test matching the bracketed prefix that Write adds, anywhere in
            // the line, so message text containing the same bracketed account also matches.
            Export(AccountLogFilePath, path, targetFile, line => line.Contains("[" + account + "]"));
        }

        private void Write(LogLevel level, string account, string message, string source, string member, int line)
        {
            // Composite format alignment pads but never truncates, so a long value shifts later
            // columns; for example, thread 7 logs as "[  7]", and Info as "INFO" padded to 7. An
            // unnamed thread's null Name formats as empty.
            Thread thread = Thread.CurrentThread;
            if (account != null)
            {
                message = "[" + account + "] " + message;
            }
            (account == null ? systemLogger : accountLogger).Log(level, string.Format("[{0,3}] {1,-16} {2,-7} {3,-30} ({4,25}:{5,4}) - {6}",
                thread.ManagedThreadId, thread.Name, level.Name.ToUpperInvariant(), source, member, line, message));
        }

        private static string SourceOf(string callerFilePath)
        {
            // LastIndexOfAny handles both separator kinds and returns -1 when there is none, so +1
            // keeps the whole name; "C:\src\Foo.Bar.cs" becomes "Foo.Bar.cs", then cutting at the
            // first dot gives "Foo".
            string name = callerFilePath.Substring(callerFilePath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            int dot = name.IndexOf('.');
            return dot < 0 ? name : name.Substring(0, dot);
        }

        private void Export(string logFile, string path, string targetFile, Func<string, bool> take)
        {
            // Flush writes out lines NLog still holds before the file is read.
            logFactory.Flush();
            List<string> lines = new List<string>();
            if (File.Exists(logFile))
            {
                // FileShare.ReadWrite and Delete let the file be read while NLog keeps it open for
                // writing.
                using (FileStream stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }
            }
            // WriteAllLines overwrites any existing target file, and a missing log file yields an
            // empty export file rather than an error.
            File.WriteAllLines(Path.Combine(path, targetFile), lines.Where(take));
        }
    }
}
