using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LorreLor.Settings;

namespace LorreLor.Installation
{
    /// <summary>
    /// The suite's programs as installed: each in its own folder below the install folder.
    /// </summary>
    internal static class InstalledApp
    {
        /// <summary>
        /// Starts the program; false when no install folder is registered or the program is not there.
        /// Starting errors pass to the caller.
        /// </summary>
        public static bool Start(string folderName, string exeName)
        {
            string installFolder = Vocom2Registry.InstallFolder;
            if (string.IsNullOrWhiteSpace(installFolder))
            {
                Logger.Warning("No install folder registered; cannot start " + exeName);
                return false;
            }

            string path = Path.Combine(installFolder, folderName, exeName);
            if (!File.Exists(path))
            {
                Logger.Warning($"'{path}' does not exist");
                return false;
            }

            Logger.Info($"Starting '{path}'...");
            using (Process process = Process.Start(new ProcessStartInfo(path) { WorkingDirectory = Path.GetDirectoryName(path), UseShellExecute = false }))
            {
                return process != null;
            }
        }

        /// <summary>
        /// The program's processes in this user session; the caller disposes them.
        /// </summary>
        public static Process[] GetProcesses(string processName)
        {
            int sessionId;
            using (Process current = Process.GetCurrentProcess())
            {
                sessionId = current.SessionId;
            }

            var processes = new List<Process>();
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                if (process.SessionId == sessionId)
                {
                    processes.Add(process);
                }
                else
                {
                    process.Dispose();
                }
            }

            return processes.ToArray();
        }
    }
}
