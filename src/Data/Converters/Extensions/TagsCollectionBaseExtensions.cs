/*
 * Copies an OsmSharp tag collection into a new Dictionary. A null collection gives an empty
 * dictionary rather than null.
 */
using System.Collections.Generic;
using OsmSharp.Tags;

namespace MapOperator.Runtime.Data.Converters.Extensions
{
    public static class TagsCollectionBaseExtensions
    {
        public static Dictionary<string, string> ToDictionary(this TagsCollectionBase tags)
        {
            var dictionary = new Dictionary<string, string>();

            if (tags != null)
            {
                foreach (var tag in tags)
                {
                    // Add throws if a key repeats.
                    dictionary.Add(tag.Key, tag.Value);
                }
            }

            return dictionary;
        }
    }
}
