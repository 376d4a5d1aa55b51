/*
 * Wraps a culture created from a language tag and chooses the names shown for it in a language
 * list. Six listed tags keep their own native and English names; any other tag uses its parent
 * culture's names, so "de-DE" is shown under the neutral German name. An unknown tag makes
 * GetCultureInfo throw, which propagates to the caller.
 */
using System.Globalization;

namespace VCIConfig.ViewModel
{
    public class LanguageViewModel
    {
        public CultureInfo CultureInfo { get; }
        public string DisplayName { get; }
        public string EnglishName { get; }
        public string SourceIetfLanguageTag { get; }

        public LanguageViewModel(string ietfLanguageTag)
        {
            SourceIetfLanguageTag = ietfLanguageTag;

            CultureInfo = CultureInfo.GetCultureInfo(ietfLanguageTag);

            // These languages are shown by their own name instead of the name of their parent culture.
            if (CultureInfo.IetfLanguageTag == "ar" || CultureInfo.IetfLanguageTag == "es-MX" || CultureInfo.IetfLanguageTag == "fr-CA" ||
                CultureInfo.IetfLanguageTag == "pt-BR" || CultureInfo.IetfLanguageTag == "zh-Hans" || CultureInfo.IetfLanguageTag == "zh-Hant")
            {
                DisplayName = CultureInfo.NativeName;
                EnglishName = CultureInfo.EnglishName;
            }
            else
            {
                DisplayName = CultureInfo.Parent.NativeName;
                EnglishName = CultureInfo.Parent.EnglishName;
            }
        }
    }
}
