using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Data;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Utils.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// True when any tag matches the pattern under OsmTag's rules: "any" as key or value is a
        /// wildcard, and keys and values compare case-insensitively. Null tags contain nothing.
        /// </summary>
        public static bool ContainsOsmTag(this Dictionary<string, string> tags, OsmTag osmTag)
        {
            if (tags == null) return false;

            foreach (KeyValuePair<string, string> tag in tags)
            {
                if (osmTag.Equals(tag)) return true;
            }

            return false;
        }

        public static bool ContainsOsmTag(this Dictionary<string, string> tags, string key, string value)
        {
            return tags.ContainsOsmTag(new OsmTag(key, value));
        }

        public static void AddOrReplace<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// Copies every entry of other into dictionary; on a shared key the value from other wins.
        /// </summary>
        public static void Merge<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> other)
        {
            if (other == null) return;

            foreach (KeyValuePair<TKey, TValue> pair in other)
            {
                dictionary[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Returns a random key. The pick follows the dictionary's enumeration order, which is the
        /// same for the same sequence of adds and removes, so a seeded generator repeats it.
        /// </summary>
        public static TKey GetRandom<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, ref Random random)
        {
            if (dictionary.Count == 0) return default;
            return dictionary.Keys.ElementAt(random.NextInt(0, dictionary.Count));
        }
    }
}
