using System;
using System.Linq;
using System.Windows;
using VCIConfig.Properties;

namespace Generics.Utils
{
    /// <summary>
    /// The configurator's settings (Properties.Settings). Every setter saves at once, so a change
    /// survives a forced close.
    /// </summary>
    public static class PropertiesSettingsUtil
    {
        public static string CurrentLanguage
        {
            get => Settings.Default.CurrentLanguage;
            set => Save(() => Settings.Default.CurrentLanguage = value);
        }

        /// <summary>
        /// Never empty: without any configured tag the list holds en-US.
        /// </summary>
        public static string[] SupportedLanguages
        {
            get
            {
                string[] languages = (Settings.Default.SupportedLanguages ?? string.Empty)
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(language => language.Trim())
                    .Where(language => language.Length > 0)
                    .ToArray();
                return languages.Length > 0 ? languages : new[] { "en-US" };
            }
        }

        /// <summary>
        /// The PC's name until the user enters one.
        /// </summary>
        public static string TesterName
        {
            get => string.IsNullOrEmpty(Settings.Default.TesterName) ? Environment.MachineName : Settings.Default.TesterName;
            set => Save(() => Settings.Default.TesterName = value);
        }

        public static string VCIConfigAppCloseEventName => Settings.Default.VCIConfigAppCloseEventName;

        public static bool DefaultCertificateUpdated
        {
            get => Settings.Default.DefaultCertificateUpdated;
            set => Save(() => Settings.Default.DefaultCertificateUpdated = value);
        }

        public static char CurrentTemperatureUnit
        {
            get => Settings.Default.CurrentTemperatureUnit;
            set => Save(() => Settings.Default.CurrentTemperatureUnit = value);
        }

        /// <summary>
        /// left is -1 when no position was stored yet.
        /// </summary>
        public static void RestoreWindowPosition(out WindowState windowState, out int left, out int top, out int width, out int height)
        {
            if (!Enum.TryParse(Settings.Default.WindowState, out windowState))
            {
                windowState = WindowState.Normal;
            }

            left = Settings.Default.WindowLeft;
            top = Settings.Default.WindowTop;
            width = Settings.Default.WindowWidth;
            height = Settings.Default.WindowHeight;
        }

        public static void StoreWindowPosition(WindowState windowState, int left, int top, int width, int height)
        {
            Save(() =>
            {
                Settings.Default.WindowState = windowState.ToString();
                Settings.Default.WindowLeft = left;
                Settings.Default.WindowTop = top;
                Settings.Default.WindowWidth = width;
                Settings.Default.WindowHeight = height;
            });
        }

        /// <summary>
        /// A settings file that cannot be written is logged; the value still holds for this run.
        /// </summary>
        private static void Save(Action change)
        {
            change();
            try
            {
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                VCIConfig.Logger.Exception("Saving the settings failed.", ex, nameof(PropertiesSettingsUtil));
            }
        }
    }
}
