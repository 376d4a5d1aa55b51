/*
 * Turns one error-memory log line into a bindable display item. The first 26 characters are parsed
 * as a timestamp, and the error code starts at index 27 and runs up to the next space; any text
 * after it is the log's own description. The code is used to look up localized description and
 * explanation texts under "Status_" keys, and it is also mapped to a Power, Warning or Error
 * source with a matching icon. Setting ErrorFilter recomputes IsVisible, and the change
 * notifications let a list hide the entries that fall outside the chosen sources.
 */
using System;
using System.Globalization;
using VCIConfig;
using VocomViewModel;
using static VCIConfig.LangResources.Resources;

namespace Generics.Utils
{
    public class ErrorMemoryItem : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// The placeholder is built from these spaces and stands in for the date text when the year
        /// is 1970.
        /// </summary>
        private const char EN_SPACE = '\u2002';
        private const char THICK_SPACE = '\u2004';
        /// <summary>
        /// The layout is a 26-character timestamp, one separator, and then the code at index 27. A
        /// line therefore needs at least 28 characters to hold one digit of a code.
        /// </summary>
        private const int TimeStampLength = 26;
        private const int ErrorCodeIndex = 27;
        private const int MinLineLength = 28;

        private static readonly Uri ms_uri_Power;
        private static readonly Uri ms_uri_Warning;
        private static readonly Uri ms_uri_Error;
        /// <summary>
        /// The base from which Uptime measures.
        /// </summary>
        private static readonly DateTime ms_Unix_Epoche;
        private static readonly string TimeStampPlaceholder;

        private readonly DateTime m_Timestamp;
        private readonly int m_ErrorCode;
        private bool m_IsExpanded;
        private bool m_IsVisible = true;
        private Source m_ErrorFilter = Source.All;

        public static CultureInfo Culture { get; set; }

        public string Timestamp => ConvertTimestamp(m_Timestamp);

        public string Uptime => CalculateUptime(m_Timestamp);

        public int Counter { get; set; }

        public string ErrorCode => ConvertErrorCode(m_ErrorCode);

        public Source ErrorSource { get; }

        public Uri ErrorImageSource => FetchErrorImageSource(ErrorSource);

        public string ErrorOriginalDescription { get; }

        public string ErrorDescription { get; }

        public string ErrorExplanation { get; }

        public bool IsExpanded
        {
            get => m_IsExpanded;
            set
            {
                // Unlike IsVisible, this notifies on every set, even when the value does not
                // change.
                m_IsExpanded = value;
                NotifyPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool IsVisible
        {
            get => m_IsVisible;
            set
            {
                if (m_IsVisible != value)
                {
                    m_IsVisible = value;
                    NotifyPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public Source ErrorFilter
        {
            get => m_ErrorFilter;
            set
            {
                if (m_ErrorFilter != value)
                {
                    m_ErrorFilter = value;
                    NotifyPropertyChanged(nameof(ErrorFilter));
                    // Visibility comes from the bit overlap between the source and the filter. A
                    // Power item (1) under the filter Warning|Error (6) gives 1&6 = 0 and is
                    // hidden, while under All (7) it is shown.
                    IsVisible = (ErrorSource & value) != 0;
                }
            }
        }

        public bool IsEnabled { get; set; } = true;

        public bool IsReadOnly { get; set; } = true;

        static ErrorMemoryItem()
        {
            ms_uri_Power = new Uri("/VCIConfig;component/Resources/ErrorMemoryPower.png", UriKind.Relative);
            ms_uri_Warning = new Uri("/VCIConfig;component/Resources/ErrorMemoryWarning.png", UriKind.Relative);
            ms_uri_Error = new Uri("/VCIConfig;component/Resources/ErrorMemoryError.png", UriKind.Relative);
            ms_Unix_Epoche = new DateTime(1970, 1, 1);
            // The placeholder is 18 en spaces followed by one thick space.
            TimeStampPlaceholder = new string(EN_SPACE, 18) + THICK_SPACE.ToString();
            try
            {
                // If the configured language is not a valid culture name, the item falls back to
                // en-US.
                Culture = new CultureInfo(PropertiesSettingsUtil.CurrentLanguage);
            }
            catch
            {
                Culture = new CultureInfo("en-US");
            }
        }

        public ErrorMemoryItem(string logLine, Source errorFilter = Source.All)
        {
            if (string.IsNullOrWhiteSpace(logLine))
                throw new ArgumentException("The log line must not be empty", nameof(logLine));

            if (logLine.Length < MinLineLength)
                throw new ArgumentException("The log line is too short", nameof(logLine));

            try
            {
                // Parsed with the current culture's rules. Any parse failure is rethrown as an
                // ArgumentException.
                m_Timestamp = DateTime.Parse(logLine.Substring(0, TimeStampLength));
            }
            catch
            {
                throw new ArgumentException("The log line contains an invalid timestamp", nameof(logLine));
            }

            try
            {
                // For "<26-char timestamp> 1012 Low input" the space is found at 31, so the code
                // is "1012" and the original description is "Low input". When no space is found,
                // IndexOf returns -1 and the rest of the line is parsed as the code.
                int spaceIndex = logLine.IndexOf(" ", ErrorCodeIndex, StringComparison.Ordinal);
                if (spaceIndex > ErrorCodeIndex)
                {
                    m_ErrorCode = int.Parse(logLine.Substring(ErrorCodeIndex, spaceIndex - ErrorCodeIndex));
                    ErrorOriginalDescription = logLine.Substring(spaceIndex).Trim();
                    // A localized text takes precedence over the text taken from the log line.
                    ErrorDescription = FetchErrorDescription(m_ErrorCode, ErrorOriginalDescription, true);
                }
                else
                {
                    m_ErrorCode = int.Parse(logLine.Substring(ErrorCodeIndex));
                    ErrorDescription = FetchErrorDescription(m_ErrorCode, null, true);
                    ErrorOriginalDescription = ErrorDescription;
                }
                ErrorSource = GetErrorSource(m_ErrorCode);
                ErrorExplanation = FetchErrorExplanation(m_ErrorCode);
            }
            catch
            {
                // Every failure in this block is reported as an invalid error code, including a
                // non-numeric code.
                throw new ArgumentException("The log line contains an invalid error code", nameof(logLine));
            }

            // The field starts as All, so the default argument changes nothing and IsVisible stays
            // true. Any other filter recomputes visibility here.
            ErrorFilter = errorFilter;
        }

        private static string ConvertTimestamp(DateTime timestamp)
        {
            if (timestamp.Year != 1970)
                return timestamp.ToString("yyyy-MM-dd HH:mm:ss");
            return TimeStampPlaceholder;
        }

        private static string CalculateUptime(DateTime timestamp)
        {
            TimeSpan uptime = timestamp.Subtract(ms_Unix_Epoche);
            // For example, 1970-01-02 03:04:05 gives "27h 4m 5s". The whole hours are truncated,
            // and the minutes and seconds are the remainders.
            return string.Format("{0}h {1}m {2}s", (long)uptime.TotalHours, uptime.Minutes, uptime.Seconds);
        }

        private static string ConvertErrorCode(int errorCode)
        {
            // For example, 42 becomes "0042", and a code with four or more digits stays as it is.
            return errorCode.ToString().PadLeft(4, '0');
        }

        /// <summary>
        /// Tries the resource culture first, then retries with the culture-less overload. Any
        /// exception yields null.
        /// </summary>
        private static string LookupResourceText(string key)
        {
            string text = null;
            try
            {
                text = VCIConfig.LangResources.Resources.ResourceManager.GetString(key, VCIConfig.LangResources.Resources.Culture);
                if (string.IsNullOrEmpty(text))
                    text = VCIConfig.LangResources.Resources.ResourceManager.GetString(key);
            }
            catch
            {
            }
            return text;
        }

        private static string FetchErrorDescription(int errorCode, string originalDescription = null, bool fallBackToDefault = true)
        {
            string description = LookupResourceText("Status_" + ConvertErrorCode(errorCode));

            if (!string.IsNullOrEmpty(originalDescription) && string.IsNullOrEmpty(description))
                description = originalDescription;

            // Callers pass false to learn whether a real text exists, as FetchErrorExplanation
            // does.
            if (string.IsNullOrEmpty(description) && fallBackToDefault)
                description = "<No description available>";

            return description;
        }

        private static string FetchErrorExplanation(int errorCode)
        {
            // The explanation falls back from the "_Long" entry, to the short localized
            // description, to a fixed placeholder. The log's own text is never used here.
            string explanation = LookupResourceText("Status_" + ConvertErrorCode(errorCode) + "_Long");

            if (string.IsNullOrEmpty(explanation))
                explanation = FetchErrorDescription(errorCode, null, false);

            if (string.IsNullOrEmpty(explanation))
                explanation = "<No explanation available>";

            return explanation;
        }

        private static Source GetErrorSource(int errorCode)
        {
            // Codes 1010 to 1013 map to Power, 1001 to Warning, and every other code to Error.
            if (errorCode >= 1010 && errorCode <= 1013)
                return Source.Power;
            if (errorCode == 1001)
                return Source.Warning;
            return Source.Error;
        }

        private static Uri FetchErrorImageSource(Source errorSource)
        {
            if (errorSource == Source.Power)
                return ms_uri_Power;
            if (errorSource == Source.Warning)
                return ms_uri_Warning;
            return ms_uri_Error;
        }

        /// <summary>
        /// Flags let one filter combine several sources; All equals 7.
        /// </summary>
        [Flags]
        public enum Source
        {
            None = 0,
            Power = 1,
            Warning = 2,
            Error = 4,
            All = Power | Warning | Error
        }
    }
}
