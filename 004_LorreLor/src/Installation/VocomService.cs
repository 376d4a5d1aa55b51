using System;
using System.Diagnostics;
using System.ServiceProcess;
using LorreLor.Settings;

namespace LorreLor.Installation
{
    /// <summary>
    /// The background service of the adapters.
    /// </summary>
    public static class VocomService
    {
        /// <summary>
        /// Null when the state cannot be read: the service is not installed, or the system has no
        /// service manager.
        /// </summary>
        public static bool? IsRunning
        {
            get
            {
                try
                {
                    using (var service = new ServiceController(Vocom2Static.VocomServiceName))
                    {
                        return service.Status == ServiceControllerStatus.Running;
                    }
                }
                catch (Exception e)
                {
                    Logger.Debug($"'{Vocom2Static.VocomServiceName}' state unknown: {e.Message}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Starting a service needs administrator rights, so the start is asked for elevated; true
        /// when it was accepted within the given time. A refused elevation throws.
        /// </summary>
        public static bool StartAsAdmin(int millisecondsTimeout)
        {
            var startInfo = new ProcessStartInfo("sc.exe", $"start \"{Vocom2Static.VocomServiceName}\"")
            {
                Verb = "runas",
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            using (Process process = Process.Start(startInfo))
            {
                return process != null && process.WaitForExit(millisecondsTimeout) && process.ExitCode == 0;
            }
        }
    }
}
