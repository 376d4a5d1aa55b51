/*
 * Appends each message as one timestamped line to a per-application file in a shared log folder.
 * Every method funnels into Print, which filters by level, serialises writes within the instance
 * through a lock, and turns any I/O failure into a false return.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace LorreLor.Logging
{
    /// <summary>
    /// Appends one line per message to "&lt;appName&gt;.log" in the suite's common log folder.
    /// </summary>
    public class ManagedLogOut : ILog
    {
        public static readonly string LogFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TALRIRIX TORBERA GmbH", "VOCOM II", "Log");

        /// <summary>
        /// Per instance: two instances writing the same file do not exclude each other.
        /// </summary>
        private readonly object sync = new object();
        private readonly string appId;
        private readonly string fileName;

        public ManagedLogOut(string appId, string appName)
        {
            this.appId = appId;
            fileName = Path.Combine(LogFolder, appName + ".log");
        }

        /// <summary>
        /// Fixed at DEBUG with no setter, so every level passes.
        /// </summary>
        public LogLevel Level { get; } = LogLevel.DEBUG;

        public bool IsActive(LogLevel logLevel) => logLevel >= Level;

        public bool Print(LogLevel logLevel, string message, [CallerMemberName] string callerName = null)
        {
            if (!IsActive(logLevel))
                return false;
            try
            {
                lock (sync)
                {
                    // Created on each write, so a folder deleted while running comes back.
                    Directory.CreateDirectory(LogFolder);
                    // The level is left-aligned in seven characters, so INFO gets three trailing
                    // spaces and the messages line up.
                    File.AppendAllText(fileName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {appId} {logLevel,-7} [{callerName}] {message}{Environment.NewLine}");
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Debug(string message, [CallerMemberName] string callerName = null) => Print(LogLevel.DEBUG, message, callerName);
        public bool Info(string message, [CallerMemberName] string callerName = null) => Print(LogLevel.INFO, message, callerName);
        public bool Warning(string message, [CallerMemberName] string callerName = null) => Print(LogLevel.WARNING, message, callerName);
        public bool Error(string message, [CallerMemberName] string callerName = null) => Print(LogLevel.ERROR, message, callerName);
        /// <summary>
        /// Exception messages go out at ERROR, followed by the exception's ToString after a space.
        /// </summary>
        public bool Exception(string message, Exception ex, [CallerMemberName] string callerName = null) => Print(LogLevel.ERROR, $"{message} {ex}", callerName);
    }
}
