/*
 * A key/value tag pattern for matching OSM tags. The word any in Key or Value matches everything,
 * and other text is compared ignoring case. Matching is one-sided: only the receiver's any acts as
 * a wildcard, so a pattern must be the instance on which Equals or == is called.
 */
using System;
using System.Collections.Generic;
using MapOperator.Runtime.Utils.Attributes;
using UnityEngine;

namespace MapOperator.Runtime.Data
{
    [Serializable]
    public struct OsmTag : IEquatable<KeyValuePair<string, string>>
    {
        [Utils.Attributes.OsmTagInfo.OsmKey]
        public string Key;
        public string Value;

        public OsmTag(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// These are patterns, not tags, so their any entries match only when the pattern is on the
        /// left. For example, WaterTags[0] == (waterway, river) is true, while the reverse order is
        /// false.
        /// </summary>
        public static readonly OsmTag[] WaterTags = new OsmTag[]
        {
            new OsmTag("waterway", "any"), // Rivers, riverbanks...
            new OsmTag("natural", "water"), // Lakes, ponds, etc.
            new OsmTag("natural", "bay"), // Bays, coastline.
            new OsmTag("natural", "strait"), // Straits
            new OsmTag("water", "any"), // Lakes, ponds, reservoirs.
            new OsmTag("any", "sea"), // Sea area.
        };

        public static bool operator ==(OsmTag a, OsmTag b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(OsmTag a, OsmTag b)
        {
            return !(a == b);
        }

        public static bool operator ==(OsmTag a, KeyValuePair<string, string> b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(OsmTag a, KeyValuePair<string, string> b)
        {
            return !(a == b);
        }

        public bool Equals(OsmTag other)
        {
            // Two tags with an empty or null key or value are equal to each other and to no valid
            // tag.
            if (!IsValid() && !other.IsValid())
            {
                return true;
            }

            if (!IsValid())
            {
                return false; // this instance is not valid
            }

            if (!other.IsValid())
            {
                return false; // other instance is not valid
            }

            // The wildcard test itself is case-sensitive, so Any or ANY is compared as ordinary
            // text.
            bool keyEquals = Key == "any" || Key.Equals(other.Key, StringComparison.OrdinalIgnoreCase);
            bool valueEquals = Value == "any" || (Value.Equals(other.Value, StringComparison.OrdinalIgnoreCase));

            return keyEquals && valueEquals;
        }

        public bool Equals(KeyValuePair<string, string> other)
        {
            return Equals(new OsmTag(other.Key, other.Value));
        }

        /// <summary>
        /// Only an OsmTag can match here; a boxed KeyValuePair gives false, unlike the typed Equals
        /// overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is OsmTag)
            {
                return Equals((OsmTag)obj);
            }

            return false;
        }

        public bool IsValid()
        {
            return !String.IsNullOrEmpty(Key) && !String.IsNullOrEmpty(Value);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Key, Value);
        }
    }
}
