/*
 * Appends a value to the list under a key, first storing a new list when the key is missing or
 * holds null.
 */
using System.Collections.Generic;

namespace Assets.Src.Extensions
{
    public static class IDictionaryExtensions
    {
        public static void AddOrCreate<TKey, TValue>(this IDictionary<TKey, IList<TValue>> dictionary, TKey key, TValue value)
        {
            if (!dictionary.TryGetValue(key, out var list) || list == null)
            {
                list = new List<TValue>();
                dictionary[key] = list;
            }
            list.Add(value);
        }
    }
}
