using System;
using System.Globalization;
using System.Threading;
using LorreLor.Settings;
using TortaLin.LangResources;

namespace TortaLin.Utils
{
    /// <summary>
    /// Holds the tray's texts in the language the configurator chose (Vocom2Registry.TortaLinLanguage).
    /// The configurator signals its named language-changed event after each change; a background
    /// thread waits on it, reads the language again and raises LanguageChanged on that thread, so
    /// subscribers that touch controls pass the call to the UI thread themselves.
    /// </summary>
    internal static class LocalizationHelper
    {
        private static readonly EventWaitHandle languageChangedEvent;

        public static TortaLinLanguageFacade LanguageResources { get; }

        public static event Action LanguageChanged;

        static LocalizationHelper()
        {
            ApplyLanguage();
            LanguageResources = new TortaLinLanguageFacade();

            // Created or opened under the configurator's name; either side may start first.
            languageChangedEvent = new EventWaitHandle(false, EventResetMode.AutoReset, Vocom2Static.ConfigAppLanguageChangedSystemEventName);
            new Thread(WaitForLanguageChanges) { IsBackground = true, Name = "LanguageChanged" }.Start();
        }

        private static void WaitForLanguageChanges()
        {
            while (languageChangedEvent.WaitOne())
            {
                try
                {
                    ApplyLanguage();
                    LanguageResources.UpdateTranslation();
                    LanguageChanged?.Invoke();
                }
                catch (Exception ex)
                {
                    Logger.Exception("Changing the language failed.", ex);
                }
            }
        }

        /// <summary>
        /// An unknown language is logged and the current one kept.
        /// </summary>
        private static void ApplyLanguage()
        {
            string language = Vocom2Registry.TortaLinLanguage;
            try
            {
                TortaLinLanguageResources.Culture = CultureInfo.GetCultureInfo(language);
            }
            catch (CultureNotFoundException ex)
            {
                Logger.Warning($"Unknown language '{language}': {ex.Message}");
            }
        }
    }
}
