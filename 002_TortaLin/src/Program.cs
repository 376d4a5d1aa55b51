/*
 * Entry point of the tray program. It sets up Windows Forms rendering and stops at once if another
 * instance runs in the same session. Otherwise it builds and starts SysTrayApp and runs a message
 * loop with no main form, which lasts until Application.Exit is called.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using LorreLor.Settings;

namespace TortaLin
{
    internal static class Program
    {
        /// <summary>
        /// One tray program per user session: a second start ends at once.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (IsRunning())
            {
                Logger.Info("Tray program is already running");
                return;
            }

            Logger.Info("Starting...");
            var sysTrayApp = new SysTrayApp();
            sysTrayApp.Start();
            Application.Run();
        }

        private static bool IsRunning()
        {
            using (Process current = Process.GetCurrentProcess())
            {
                foreach (Process process in Process.GetProcessesByName(Vocom2Static.SysTrayAppProccessName))
                {
                    // Each listed process is disposed, including the one that causes the early
                    // return.
                    using (process)
                    {
                        // The current process may carry the same name, so it is skipped by Id;
                        // instances in other user sessions do not count.
                        if (process.Id != current.Id && process.SessionId == current.SessionId)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
