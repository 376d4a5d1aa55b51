/*
 * Log levels and the contract each logger fulfils: every method writes one message and returns
 * whether it was written.
 */
using System;
using System.Runtime.CompilerServices;

namespace LorreLor.Logging
{
    /// <summary>
    /// Order matters: ManagedLogOut enables a level with &gt;=, so DEBUG is lowest and ERROR
    /// highest.
    /// </summary>
    public enum LogLevel
    {
        DEBUG,
        INFO,
        WARNING,
        ERROR
    }

    public interface ILog
    {
        bool IsActive(LogLevel logLevel);
        bool Print(LogLevel logLevel, string message, [CallerMemberName] string callerName = null);
        bool Debug(string message, [CallerMemberName] string callerName = null);
        bool Info(string message, [CallerMemberName] string callerName = null);
        bool Warning(string message, [CallerMemberName] string callerName = null);
        bool Error(string message, [CallerMemberName] string callerName = null);
        bool Exception(string message, Exception ex, [CallerMemberName] string callerName = null);
    }
}
