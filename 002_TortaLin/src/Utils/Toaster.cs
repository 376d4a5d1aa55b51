using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using TortaLin.Utils.Win10;
using TortaLin.Utils.Win7;
using TortaLin.ViewModel;

namespace TortaLin.Utils
{
    /// <summary>
    /// Picks the toast backend for the running system: Windows toasts from Windows 10 on, balloons
    /// of the tray's NotifyIcon on older Windows and on any other system.
    /// </summary>
    internal static class Toaster
    {
        /// <summary>
        /// Folder of the toast images TortaLinToastIconVocom{n}.png, beside the program.
        /// </summary>
        public static readonly string ResourcesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

        public static WindowsVersion WindowsVersion { get; } = GetWindowsVersion();

        public static IToaster Create(IDispatcher dispatcher, NotifyIcon notifyIcon)
        {
            if (WindowsVersion >= WindowsVersion.Windows10)
            {
                return new Win10Toaster(dispatcher);
            }
            return new Win7Toaster(notifyIcon);
        }

        private static WindowsVersion GetWindowsVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform == PlatformID.Win32Windows)
            {
                return WindowsVersion.Legacy;
            }
            if (os.Platform != PlatformID.Win32NT)
            {
                return WindowsVersion.Unknown;
            }

            // A program without a compatibility manifest is told 6.2 on Windows 10 too; the
            // registry value exists from Windows 10 on.
            if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null) is int major && major >= 10)
            {
                return WindowsVersion.Windows10;
            }

            Version version = os.Version;
            if (version.Major < 6)
            {
                return WindowsVersion.Legacy;
            }
            if (version.Major > 6)
            {
                return WindowsVersion.Windows10;
            }
            switch (version.Minor)
            {
                case 0:
                    return WindowsVersion.WindowsVista;
                case 1:
                    return WindowsVersion.Windows7;
                case 2:
                    return WindowsVersion.Windows8;
                default:
                    return WindowsVersion.Windows81;
            }
        }
    }
}
