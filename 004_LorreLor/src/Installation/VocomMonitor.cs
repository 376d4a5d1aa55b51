using System;
using System.Diagnostics;
using LorreLor.Settings;

namespace LorreLor.Installation
{
    /// <summary>
    /// The tray program, which monitors the adapters for the user.
    /// </summary>
    public static class VocomMonitor
    {
        /// <summary>
        /// True when the tray program runs in this session and its message loop answers within the
        /// given time.
        /// </summary>
        public static bool IsAlive(int millisecondsTimeout)
        {
            bool isAlive = false;
            foreach (Process process in InstalledApp.GetProcesses(Vocom2Static.SysTrayAppProccessName))
            {
                using (process)
                {
                    try
                    {
                        isAlive = isAlive || process.WaitForInputIdle(millisecondsTimeout);
                    }
                    catch (InvalidOperationException e)
                    {
                        // The process has exited meanwhile, or has no message loop.
                        Logger.Debug($"{process.Id} does not answer: {e.Message}");
                    }
                }
            }

            return isAlive;
        }
    }
}
