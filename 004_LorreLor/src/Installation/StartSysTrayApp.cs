using System.Diagnostics;
using LorreLor.Settings;

namespace LorreLor.Installation
{
    /// <summary>
    /// Starts the installed tray program.
    /// </summary>
    public static class StartSysTrayApp
    {
        /// <summary>
        /// With onlyIfNotRunning, a tray program already running in this session counts as started,
        /// so a second one is not launched beside one that is still busy.
        /// </summary>
        public static bool Start(bool onlyIfNotRunning)
        {
            if (onlyIfNotRunning)
            {
                Process[] running = InstalledApp.GetProcesses(Vocom2Static.SysTrayAppProccessName);
                foreach (Process process in running)
                {
                    process.Dispose();
                }

                if (running.Length > 0)
                {
                    Logger.Info("Tray program is already running");
                    return true;
                }
            }

            return InstalledApp.Start(Vocom2Static.SysTrayAppFolderName, Vocom2Static.SysTrayAppExeName);
        }
    }
}
