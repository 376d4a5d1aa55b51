/*
 * Holds one process-wide ILog that is created in the static constructor and registered there as
 * the library's global logger. Because of this, the first use of any member sets up logging for
 * the whole process. Every method forwards to that single instance, and CallerMemberName supplies
 * the calling method's name automatically.
 */
using System.Runtime.CompilerServices;
using LorreLor;
using LorreLor.Logging;


namespace VCIConfig
{
    static class Logger
    {
        static readonly ILog loggerInstance;
        static Logger()
        {
            // The two strings are passed unchanged to ManagedLogOut.
            loggerInstance = new ManagedLogOut("VCII-CFGGUI", "VocomConfiguratorGUI");
            LorreLor.Logger.SetGlobalInstance(loggerInstance);
        }

        public static ILog GetInstance()
        {
            return loggerInstance;
        }

        /// <summary>
        /// Callers can check this first to avoid building messages for an inactive level.
        /// </summary>
        public static bool IsActive(LogLevel logLevel) => loggerInstance.IsActive(logLevel);

        // Unfortunately cannot name this Logger due to causing a name conflict with class name
        public static bool Log(LogLevel logLevel, string message, [CallerMemberName] string callerName = null) => loggerInstance.Print(logLevel, message, callerName);

        public static bool Debug(string message, [CallerMemberName] string callerName = null) => loggerInstance.Debug(message, callerName);
        public static bool Info(string message, [CallerMemberName] string callerName = null) => loggerInstance.Info(message, callerName);
        public static bool Warning(string message, [CallerMemberName] string callerName = null) => loggerInstance.Warning(message, callerName);
        public static bool Error(string message, [CallerMemberName] string callerName = null) => loggerInstance.Error(message, callerName);
        /// <summary>
        /// The message and the exception are passed separately, so the instance receives the
        /// exception object itself.
        /// </summary>
        public static bool Exception(string message, System.Exception ex, [CallerMemberName] string callerName = null) => loggerInstance.Exception(message, ex, callerName);

        /// <summary>
        /// The name of the calling member, for messages that name it themselves.
        /// </summary>
        public static string Actual([CallerMemberName] string callerName = null) => callerName;
    }
}
