using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRIVEFEN.Network
{
    /// <summary>
    /// The countries a WLAN can be set to, from the embedded "number;name" list: the ISO 3166
    /// numeric code (as written, e.g. "040") and the name.
    /// </summary>
    public static class WiFiCountryCodes
    {
        /// <summary>
        /// The manifest name of the list in this assembly.
        /// </summary>
        public const string ResourceName = "BRIVEFEN.Network.WIFICountryCodes.csv";

        public static List<KeyValuePair<string, string>> WiFiCountryCodeList { get; } = Load().ToList();

        private static IEnumerable<KeyValuePair<string, string>> Load()
        {
            using (Stream stream = typeof(WiFiCountryCodes).Assembly.GetManifestResourceStream(ResourceName))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(';');
                    if (parts.Length == 2)
                        yield return new KeyValuePair<string, string>(parts[0].Trim(), parts[1].Trim());
                }
            }
        }
    }
}
