/*
 * Builds the list of supported languages from settings on first use of the class, selects the
 * stored current language, and applies it to the thread cultures and to the WPF language default.
 * A named system event is created in the same static constructor and is set whenever
 * SetCurrentLanguage runs, so other parties can react to a change. SetCurrentLanguage stores the
 * new choice in settings and the registry but does not reapply the GUI culture itself.
 * GetPotentialLanguageFolderNames lazily yields candidate folder names for the current language,
 * followed by English fallbacks.
 */
using Generics.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using LorreLor.Settings;
using VCIConfig.LangResources;

namespace VCIConfig.ViewModel
{
    internal static class LanguageController
    {
        public static List<LanguageViewModel> SupportedLanguages { get; }
        private static LanguageViewModel ms_lvmCurrentLanguage;
        /// <summary>
        /// Created with EventResetMode.AutoReset and set only by SetCurrentLanguage.
        /// </summary>
        private static readonly SystemEvent ms_languageChangedEvent;

        static LanguageController()
        {
            ms_languageChangedEvent = new SystemEvent("VOCOM II Configurator Language Changed", false, EventResetMode.AutoReset, false);
            SupportedLanguages = InitLanguages(out var current);
            ms_lvmCurrentLanguage = current;
            // The GUI culture is applied here only, once per process, using the language resolved
            // from settings.
            SetGuiLanguage(current);
        }

        // gets the current language
        public static LanguageViewModel GetCurrentLanguage()
        {
            return ms_lvmCurrentLanguage;
        }

        // sets the current language
        public static void SetCurrentLanguage(LanguageViewModel value)
        {
            Logger.Info($"Setting CurrentLanguage: {value?.SourceIetfLanguageTag} ({value?.EnglishName})");
            ms_lvmCurrentLanguage = value;
            // The settings write is outside the try, so a failure there propagates; a failing
            // registry write is only logged, and the event is still set.
            PropertiesSettingsUtil.CurrentLanguage = ms_lvmCurrentLanguage.CultureInfo.IetfLanguageTag;

            try
            {
                Vocom2Registry.TortaLinLanguage = ms_lvmCurrentLanguage.CultureInfo.IetfLanguageTag;
            }
            catch (Exception ex)
            {
                Logger.Error($"LanguageController::SetCurrentLanguage reports {ex.Message}");
            }

            // let clients know the GUI language changed.
            ms_languageChangedEvent.Set();
        }

        // inits the languages
        private static List<LanguageViewModel> InitLanguages(out LanguageViewModel currentLanguage)
        {
            currentLanguage = null;
            string current = PropertiesSettingsUtil.CurrentLanguage;

            var languages = new List<LanguageViewModel>();
            foreach (string sourceIetfLanguageTag in PropertiesSettingsUtil.SupportedLanguages)
            {
                var lvmLanguage = new LanguageViewModel(sourceIetfLanguageTag);
                // Matching uses the normalized IETF tag of the created culture, so the stored
                // value must equal that normalized form to be selected.
                if (lvmLanguage.CultureInfo.IetfLanguageTag == current)
                    currentLanguage = lvmLanguage;
                languages.Add(lvmLanguage);
            }

            if (currentLanguage == null)
                currentLanguage = languages[0];

            return languages;
        }

        // sets the GUI language
        private static void SetGuiLanguage(LanguageViewModel _lvmLanguageModel)
        {
            try
            {
                Logger.Info($"Applying GUI language {_lvmLanguageModel?.SourceIetfLanguageTag} ({_lvmLanguageModel?.EnglishName})");
                Thread.CurrentThread.CurrentCulture = _lvmLanguageModel.CultureInfo;
                Thread.CurrentThread.CurrentUICulture = _lvmLanguageModel.CultureInfo;

                // Sets the defaults for threads created later as well as the calling thread.
                CultureInfo.DefaultThreadCurrentCulture = _lvmLanguageModel.CultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = _lvmLanguageModel.CultureInfo;

                // this is the key line that will propagate changes throughout the application
                FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(_lvmLanguageModel.CultureInfo.IetfLanguageTag)));
            }
            catch (Exception ex)
            {
                Logger.Exception("Applying GUI language failed.", ex);
            }
        }

        // returns a list of potential language folder names
        public static IEnumerable<string> GetPotentialLanguageFolderNames()
        {
            // Settings are read on the first enumeration step, not when this method is called.
            string currentLanguage = PropertiesSettingsUtil.CurrentLanguage;
            yield return currentLanguage;

            // Duplicates are not removed: for "de-DE" this yields de-DE, then de-DE, de, deu, deu,
            // de, de, and then the en-US and en-GB aliases.
            foreach (string culture in GetCultureAliases(currentLanguage))
                yield return culture;

            foreach (string culture in GetCultureAliases("en-US"))
                yield return culture;
            foreach (string culture in GetCultureAliases("en-GB"))
                yield return culture;
        }

        private static IEnumerable<string> GetCultureAliases(string language)
        {
            CultureInfo culture = null;
            try
            {
                culture = CultureInfo.GetCultureInfo(language);
            }
            catch (Exception ex)
            {
                // An invalid or null tag is only logged; no aliases are yielded for it, and the
                // caller still receives the raw tag first.
                Logger.Warning($"Failed to create CultureInfo from '{language}': {ex.Message}");
            }

            if (culture != null)
            {
                yield return culture.IetfLanguageTag;
                if (culture.Parent != null)
                    yield return culture.Parent.IetfLanguageTag;

                yield return culture.ThreeLetterISOLanguageName;
                if (culture.Parent != null)
                    yield return culture.Parent.ThreeLetterISOLanguageName;

                yield return culture.TwoLetterISOLanguageName;
                if (culture.Parent != null)
                    yield return culture.Parent.TwoLetterISOLanguageName;
            }
        }
    }
}
