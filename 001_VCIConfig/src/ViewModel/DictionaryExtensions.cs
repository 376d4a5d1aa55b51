/*
 * Adds TryGet, which returns the stored value, or default(TValue) (null for strings) when the
 * dictionary is null or lacks the key, instead of throwing.
 */
using System.Collections.Generic;

namespace VCIConfig.ViewModel
{
    public static class DictionaryExtensions
    {
        public static TValue TryGet<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary == null
                || !dictionary.ContainsKey(key))
            {
                return default(TValue);
            }

            return dictionary[key];
        }
    }
}
