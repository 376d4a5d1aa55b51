/*
 * Static logging front for the tray program. The first use of any method creates one ManagedLogOut
 * instance and registers it as LorreLor's global logger. Every call then forwards to that
 * instance, with the caller's member name supplied through CallerMemberName, and returns its bool
 * result unchanged.
 */
using System.Runtime.CompilerServices;
using LorreLor;
using LorreLor.Logging;


namespace TortaLin
{
    static class Logger
    {
        static readonly ILog loggerInstance;
        static Logger()
        {
            loggerInstance = new ManagedLogOut("VCII-TRAY", "TortaLin");
            LorreLor.Logger.SetGlobalInstance(loggerInstance);
        }

        public static bool Debug(string message, [CallerMemberName] string callerName = null) => loggerInstance.Debug(message, callerName);
        public static bool Info(string message, [CallerMemberName] string callerName = null) => loggerInstance.Info(message, callerName);
        public static bool Warning(string message, [CallerMemberName] string callerName = null) => loggerInstance.Warning(message, callerName);
        public static bool Exception(string message, System.Exception ex, [CallerMemberName] string callerName = null) => loggerInstance.Exception(message, ex, callerName);
    }
}
