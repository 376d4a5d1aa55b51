/*
 * An ordered key/value list that allows duplicate keys, with case-insensitive lookup. It holds
 * both distinguished-name attributes and parsed certificate info.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VCIConfig.ViewModel
{
    public class CertItemList : List<KeyValuePair<string, string>>
    {
        public void Add(string key, string value)
        {
            Add(new KeyValuePair<string, string>(key, value));
        }

        public string TryGet(string key)
        {
            // Returns the first match. With no match, FirstOrDefault yields a default pair whose
            // Value is null.
            return this.FirstOrDefault(item => item.Key.ToLowerInvariant() == key.ToLowerInvariant()).Value;
        }

        /// <summary>
        /// Tries the keys in the given order. Empty values are skipped like missing ones.
        /// </summary>
        public string TryGetFallback(string fallbackValue, params string[] keys)
        {
            foreach (string key in keys)
            {
                string value = TryGet(key);
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }

            return fallbackValue;
        }

        /// <summary>
        /// Appends to the value of the last entry. Returns false, changing nothing, when the list
        /// is empty.
        /// </summary>
        public bool ConcatValue(string value, string separator)
        {
            if (Count > 0)
            {
                KeyValuePair<string, string> keyValuePair = this[Count - 1];
                this[Count - 1] = new KeyValuePair<string, string>(keyValuePair.Key, keyValuePair.Value + separator + value);
                return true;
            }

            return false;
        }
    }
}
