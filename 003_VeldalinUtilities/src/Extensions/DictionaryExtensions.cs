/*
 * Adds two dictionary helpers: AddOrReplace writes a key whether or not it already exists, and
 * AddIfValueNotNull adds only non-null values and returns the dictionary for chaining.
 */
using System.Collections.Generic;

namespace Veldalin.Utilities.Extensions
{
    /// <summary>
    /// Dictionary extensions.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds the or replace.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public static void AddOrReplace<TKey, TValue>(
            this Dictionary<TKey, TValue> dictionary,
            TKey key,
            TValue value)
        {
            // The ContainsKey check avoids the ArgumentException that Add throws for an existing
            // key.
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
            }
            else
            {
                dictionary.Add(key, value);
            }
        }

        public static IDictionary<TKey, TValue> AddIfValueNotNull<TKey, TValue>(
       this IDictionary<TKey, TValue> dictionary,
       TKey key,
       TValue value)
        {
            // A null value or null dictionary skips the add silently. A duplicate key still
            // reaches Add and throws, because this method only adds.
            if (value != null && dictionary != null)
            {
                dictionary.Add(key, value);
            }
            return dictionary;
        }
    }
}
