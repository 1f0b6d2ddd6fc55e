using System;
using System.Runtime.CompilerServices;

namespace Puzzle.Interfaces.Infrastructure
{
    /// <summary>
    /// Logging contract with two log files: a system log and a per-account log. Every overload
    /// taking an account string belongs to the account log.
    /// </summary>
    public interface ICommonLogs
    {
        /// <summary>
        /// Settable, so the target file can be changed at run time; ExportAccountLog works with the
        /// same account key.
        /// </summary>
        string AccountLogFilePath { get; set; }
        string SystemLogFilePath { get; set; }

        /// <summary>
        /// Log the business action and sequence
        /// <para>Log Level  : INFO </para>
        /// <para>Log Pattern: {MM-dd HH:mm:ss.ffff}|[{Thread.CurrentThread.ManagedThreadId, -3}] {Thread.CurrentThread.Name,-16} {Level,-7} {Source,-30} ({MemberName,25}:{LineNumber,4}) - {Message} </para>
        /// <para>Log Format : 08-28 05:45:09.1315|[  6] HistoricalWorker       INFO    HistoricalWorker               (      backQuery_RunWorkerCompleted: 234) - RunAt:</para>
        /// </summary>
        /// <param name="message">Log any additional message</param>
        void RunAt(string message = "", [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Log the function entrance
        /// <para>Log Level  : INFO </para>
        /// <para>Log Pattern: {MM-dd HH:mm:ss.ffff}|[{Thread.CurrentThread.ManagedThreadId, -3}] {Thread.CurrentThread.Name,-16} {Level,-7} {Source,-30} ({MemberName,25}:{LineNumber,4}) - {Message} </para>
        /// <para>Log Format : 08-28 05:45:09.1315|[  6] HistoricalWorker       INFO    HistoricalWorker               (      backQuery_RunWorkerCompleted: 234) - Start</para>
        /// </summary>
        void Start([CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Log the function's exit point
        /// <para>Log Level  : INFO </para>
        /// <para>Log Pattern: {MM-dd HH:mm:ss.ffff}|[{Thread.CurrentThread.ManagedThreadId, -3}] {Thread.CurrentThread.Name,-16} {Level,-7} {Source,-30} ({MemberName,25}:{LineNumber,4}) - {Message} </para>
        /// <para>Log Format : 08-28 05:45:09.1315|[  6] HistoricalWorker       INFO    HistoricalWorker               (      backQuery_RunWorkerCompleted: 234) - End</para>
        /// </summary>
        void End([CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Logging that can be used to record messages as developers debug code
        /// <para>Log Level  : TRACE</para>
        /// <para>Log Pattern: {MM-dd HH:mm:ss.ffff}|[{Thread.CurrentThread.ManagedThreadId, -3}] {Thread.CurrentThread.Name,-16} {Level,-7} {Source,-30} ({MemberName,25}:{LineNumber,4}) - {Message} </para>
        /// <para>Log Format : 08-28 05:45:16.3369|[  6] HistoricalWorker       TRACE   HistoricalWorker               (      backQuery_RunWorkerCompleted: 237) - Hello World</para>
        /// </summary>
        /// <param name="message">The message to output into the logger</param>
        void Trace(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");
        /// <summary>
        /// With two string parameters, a call such as Trace("a", "b") binds here and treats the
        /// first string as the account, not the message.
        /// </summary>
        void Trace(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Logging that can be used to diagnose system issues
        /// <para>Log Level  : DEBUG</para>
        /// <para>Log Pattern: {MM-dd HH:mm:ss.ffff}|[{Thread.CurrentThread.ManagedThreadId, -3}] {Thread.CurrentThread.Name,-16} {Level,-7} {Source,-30} ({MemberName,25}:{LineNumber,4}) - {Message} </para>
        /// <para>Log Format : 08-28 05:45:21.2108|[  6] HistoricalWorker       DEBUG   HistoricalWorker               (      backQuery_RunWorkerCompleted: 238) - Hello World</para>
        /// </summary>
        /// <param name="message">The message to output into the logger</param>
        void Debug(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Takes no caller attributes, so the member name and line in the log pattern are not
        /// captured automatically by this overload.
        /// </summary>
        void Debug(object sender, string message);

        /// <summary>
        /// Same binding rule as the account overloads of Trace: the first string is the account.
        /// </summary>
        void Debug(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Logging that can be used to record runtime information regarding system state
        /// <para>Log Level  : INFO </para>
        /// <para>Log Pattern: {MM-dd HH:mm:ss.ffff}|[{Thread.CurrentThread.ManagedThreadId, -3}] {Thread.CurrentThread.Name,-16} {Level,-7} {Source,-30} ({MemberName,25}:{LineNumber,4}) - {Message} </para>
        /// <para>Log Format : 08-28 05:45:17.6773|[  6] HistoricalWorker       INFO    HistoricalWorker               (      backQuery_RunWorkerCompleted: 235) - Hello World</para>
        /// </summary>
        /// <param name="message">The message to output into the logger</param>
        void Info(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Account overload; a call with two string literals resolves here rather than to
        /// Info(message) with a named argument.
        /// </summary>
        void Info(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");


        /// <summary>
        /// Used to define an early warning for an event that might lead to failure
        /// <para>Log Level  : WARN </para>
        /// <para>Log Pattern: {MM-dd HH:mm:ss.ffff}|[{Thread.CurrentThread.ManagedThreadId, -3}] {Thread.CurrentThread.Name,-16} {Level,-7} {Source,-30} ({MemberName,25}:{LineNumber,4}) - {Message} </para>
        /// <para>Log Format : 08-28 05:45:17.6773|[  6] HistoricalWorker       INFO    HistoricalWorker               (      backQuery_RunWorkerCompleted: 235) - Hello World</para>
        /// </summary>
        /// <param name="message">The message to output into the logger</param>
        void Warn(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Account overload; the first string is the account, the second the message.
        /// </summary>
        void Warn(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Logging where an error and the system has recovered
        /// <para>Log Level  : ERROR</para>
        /// <para>Log Pattern: {MM-dd HH:mm:ss.ffff}|[{Thread.CurrentThread.ManagedThreadId, -3}] {Thread.CurrentThread.Name,-16} {Level,-7} {Source,-30} ({MemberName,25}:{LineNumber,4}) - {Message} </para>
        /// <para>Log Format : 08-28 05:45:07.2485|[  6] HistoricalWorker       ERROR   HistoricalWorker               (      backQuery_RunWorkerCompleted: 232) - RunAt:</para>
        /// </summary>
        /// <param name="message"></param>
        void Error(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Sender-based overload with no caller attributes, like Debug(object, string).
        /// </summary>
        void Error(object sender, string message);

        /// <summary>
        /// Exception overload without a message or caller attributes.
        /// </summary>
        void Error(object sender, Exception exception);

        /// <summary>
        /// When a message and an account are both strings, argument order decides the overload:
        /// account first.
        /// </summary>
        void Error(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Message with exception; the caller attributes come after the exception, so name them if
        /// passing explicitly.
        /// </summary>
        void Error(string message, Exception exception, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Account, message and exception together; the most specific Error overload.
        /// </summary>
        void Error(string account, string message, Exception exception, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Highlights where the current application may be about to abort and is unrecoverable
        /// <para>Log Level  : FATAL</para>
        /// <para>Log Pattern: {MM-dd HH:mm:ss.ffff}|[{Thread.CurrentThread.ManagedThreadId, -3}] {Thread.CurrentThread.Name,-16} {Level,-7} {Source,-30} ({MemberName,25}:{LineNumber,4}) - {Message} </para>
        /// <para>Log Format : 08-28 05:45:07.2485|[  6] HistoricalWorker       ERROR   HistoricalWorker               (      backQuery_RunWorkerCompleted: 232) - RunAt:</para>
        /// </summary>
        /// <param name="message">The message.</param>
        void Fatal(string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Account overload for Fatal; the first string is the account.
        /// </summary>
        void Fatal(string account, string message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Fatal with an exception and caller attributes filled in by the compiler.
        /// </summary>
        void Fatal(string message, Exception exception, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// Account, message and exception together for Fatal.
        /// </summary>
        void Fatal(string account, string message, Exception exception, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "");

        /// <summary>
        /// path and targetFile are separate arguments; the implementation decides how they combine.
        /// </summary>
        void ExportSystemLog(string path, string targetFile);

        /// <summary>
        /// Exports only the given account's log into targetFile.
        /// </summary>
        void ExportAccountLog(string path, string account, string targetFile);
    }

}
