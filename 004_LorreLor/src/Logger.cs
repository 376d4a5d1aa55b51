/*
 * Forwards log calls to one program-wide ILog; until SetGlobalInstance supplies one, or after it
 * is given null, every call does nothing and returns false.
 */
using System;
using System.Runtime.CompilerServices;
using LorreLor.Logging;

namespace LorreLor
{
    /// <summary>
    /// Static facade over the program's global logger; silent until a program sets one.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Read on every call.
        /// </summary>
        private static ILog globalInstance;

        public static void SetGlobalInstance(ILog instance) => globalInstance = instance;

        public static bool IsActive(LogLevel logLevel) => globalInstance?.IsActive(logLevel) ?? false;
        /// <summary>
        /// callerName is passed on explicitly, so the ILog records the member that called the
        /// facade, not the facade method itself.
        /// </summary>
        public static bool Debug(string message, [CallerMemberName] string callerName = null) => globalInstance?.Debug(message, callerName) ?? false;
        public static bool Info(string message, [CallerMemberName] string callerName = null) => globalInstance?.Info(message, callerName) ?? false;
        public static bool Warning(string message, [CallerMemberName] string callerName = null) => globalInstance?.Warning(message, callerName) ?? false;
        public static bool Exception(string message, Exception ex, [CallerMemberName] string callerName = null) => globalInstance?.Exception(message, ex, callerName) ?? false;
    }
}
