/*
 * Finds the value paired with a case-insensitive "name=" entry in a flat list of strings, where
 * the value sits in a later entry.
 */
using System.Collections.Generic;

namespace VCIConfig.ViewModel
{
    public static class ListExtensions
    {
        public static string TryGet(this List<string> list, string key)
        {
            if (list?.Count > 0 && key != null)
            {
                // Key "Port" becomes "port=", which matches an entry "PORT=".
                key = key.ToLowerInvariant() + "=";
                for (var index = 0; index < list.Count; index++)
                {
                    if (list[index]?.ToLowerInvariant() == key)
                    {
                        index++;
                        for (; index < list.Count; index++)
                        {
                            // Later entries ending in "=" are skipped, so for ["a=", "b=", "x"]
                            // and key "a" the result is "x".
                            if (list[index]?.EndsWith("=") != true)
                            {
                                return list[index];
                            }
                        }
                        // Only the first matching entry is tried, and the result is null if no
                        // value follows it.
                        break;
                    }
                }
            }
            return null;
        }
    }
}
