/*
 * Turns the raw tags and geometry of OSM records into typed values. A seed built from an object's
 * two ids feeds a Unity.Mathematics.Random. The tag readers try a fixed list of keys in priority
 * order and pass each value to a small parser: length units, a roof-shape table, or hex and named
 * colours. The geometry helpers project points through an IPositionMapper onto the X/Z plane, then
 * build polygons, optionally simplified and reoriented. All members are static and share only the
 * read-only key arrays, tables and compiled regexes declared at the top.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.ConvertedData.Interfaces;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Databases;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MeshConstructors.Buildings.Roofs;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Data
{
    /// <summary>
    /// Reading OSM records: deterministic randoms, tag values (heights, roof shape, colour) and
    /// their geometry in world space.
    /// </summary>
    public static class DTOExtensions
    {
        /// <summary>
        /// A parser gets the trimmed tag text and returns false when it cannot read it;
        /// TryGetOsmValue hands back whatever it wrote to result.
        /// </summary>
        public delegate bool TryParseHandler<T>(string value, out T result);

        /// <summary>
        /// Tag naming the prefab an OSM point stands for (written back by the generators).
        /// </summary>
        public const string PrefabTag = "prefab";

        /// <summary>
        /// In each key array the order is the precedence: the first key whose value parses wins,
        /// and a later key is only consulted when an earlier one is missing or unreadable.
        /// </summary>
        private static readonly string[] HeightKeys = { "height", "building:height" };
        private static readonly string[] MinHeightKeys = { "min_height", "building:min_height" };
        private static readonly string[] RoofShapeKeys = { "roof:shape", "building:roof:shape" };
        private static readonly string[] ColourKeys = { "building:colour", "building:color", "colour", "color" };

        /// <summary>
        /// Anchored at both ends, so trailing text fails the match; group 1 is the feet, group 2
        /// the optional inches, as in "10'6\"" or "10 ft 6 in".
        /// </summary>
        private static readonly Regex FeetInches = new Regex(@"^(\d+(?:\.\d+)?)\s*(?:'|ft|feet)\s*(?:(\d+(?:\.\d+)?)\s*(?:""|in|inch|inches)?)?$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Group 1 also accepts a leading-dot number such as ".5"; group 2 is the optional unit,
        /// and a missing unit or any metre spelling leaves the number unchanged.
        /// </summary>
        private static readonly Regex NumberWithUnit = new Regex(@"^(\d+(?:\.\d+)?|\.\d+)\s*(m|meters?|metres?|km|mi)?$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Keys are lower case because TryGetRoofType trims and lowercases the tag value before the
        /// lookup; several OSM shapes share one buildable RoofType.
        /// </summary>
        private static readonly Dictionary<string, RoofType> RoofShapes = new Dictionary<string, RoofType>
        {
            { "flat", RoofType.Flat },
            { "gabled", RoofType.Gabled },
            { "saltbox", RoofType.Gabled },
            { "gambrel", RoofType.Gabled },
            { "skillion", RoofType.Gabled },
            { "hipped", RoofType.Hipped },
            { "half-hipped", RoofType.Hipped },
            { "side_hipped", RoofType.Hipped },
            { "mansard", RoofType.Hipped },
            { "pyramidal", RoofType.Pyramid },
            { "pyramid", RoofType.Pyramid },
            { "cone", RoofType.Pyramid },
            { "dome", RoofType.Dome },
            { "round", RoofType.Dome },
            { "onion", RoofType.Onion },
            { "tent", RoofType.Tent },
            { "tented", RoofType.Tent },
        };

        // CSS colour names, the ones OSM colour tags use.
        private static readonly Dictionary<string, uint> ColourNames = new Dictionary<string, uint>
        {
            { "white", 0xFFFFFF }, { "black", 0x000000 }, { "gray", 0x808080 }, { "silver", 0xC0C0C0 },
            { "lightgray", 0xD3D3D3 }, { "darkgray", 0xA9A9A9 }, { "dimgray", 0x696969 },
            { "gainsboro", 0xDCDCDC }, { "whitesmoke", 0xF5F5F5 }, { "slategray", 0x708090 },
            { "red", 0xFF0000 }, { "darkred", 0x8B0000 }, { "maroon", 0x800000 }, { "firebrick", 0xB22222 },
            { "brown", 0xA52A2A }, { "sienna", 0xA0522D }, { "saddlebrown", 0x8B4513 },
            { "chocolate", 0xD2691E }, { "peru", 0xCD853F }, { "tan", 0xD2B48C }, { "burlywood", 0xDEB887 },
            { "wheat", 0xF5DEB3 }, { "beige", 0xF5F5DC }, { "ivory", 0xFFFFF0 }, { "cream", 0xFFFDD0 },
            { "linen", 0xFAF0E6 }, { "antiquewhite", 0xFAEBD7 }, { "khaki", 0xF0E68C }, { "darkkhaki", 0xBDB76B },
            { "orange", 0xFFA500 }, { "darkorange", 0xFF8C00 }, { "coral", 0xFF7F50 }, { "salmon", 0xFA8072 },
            { "pink", 0xFFC0CB }, { "yellow", 0xFFFF00 }, { "lightyellow", 0xFFFFE0 }, { "gold", 0xFFD700 },
            { "olive", 0x808000 }, { "green", 0x008000 }, { "darkgreen", 0x006400 }, { "lime", 0x00FF00 },
            { "lightgreen", 0x90EE90 }, { "teal", 0x008080 }, { "cyan", 0x00FFFF }, { "aqua", 0x00FFFF },
            { "turquoise", 0x40E0D0 }, { "blue", 0x0000FF }, { "navy", 0x000080 }, { "darkblue", 0x00008B },
            { "lightblue", 0xADD8E6 }, { "skyblue", 0x87CEEB }, { "steelblue", 0x4682B4 },
            { "purple", 0x800080 }, { "violet", 0xEE82EE }, { "magenta", 0xFF00FF }, { "fuchsia", 0xFF00FF },
        };

        #region Randoms

        /// <summary>
        /// A generator seeded from the object's ids, so the same object draws the same numbers on
        /// every run. An OSM record and the data converted from it share the seed.
        /// </summary>
        public static Random GetRandom(this OsmObject osmObject) => CreateRandom(osmObject.ID, osmObject.OsmId);

        public static Random GetRandom(this IOsmData osmData) => CreateRandom(osmData.Id, osmData.OsmId);

        private static Random CreateRandom(long id, long osmId)
        {
            // osmId is offset before mixing so that an object whose two ids are equal does not XOR
            // two identical mixes into zero.
            ulong hash = Mix((ulong)id) ^ Mix((ulong)osmId + 0x9E3779B97F4A7C15UL);
            // Folds the 64-bit hash into 32 bits by XORing its high half into its low half, so
            // both halves affect the seed.
            uint seed = (uint)(hash ^ (hash >> 32));
            // Unity.Mathematics.Random refuses a zero seed.
            return new Random(seed == 0 ? 0x6C8E9CF5u : seed);
        }

        /// <summary>
        /// Each shift-XOR-multiply round spreads every input bit across the word, so neighbouring
        /// ids give unrelated seeds.
        /// </summary>
        private static ulong Mix(ulong x)
        {
            // SplitMix64 finaliser.
            x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
            x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
            return x ^ (x >> 31);
        }

        #endregion

        #region Tags

        /// <summary>
        /// False when the object has no such tag or the parser rejects its (trimmed) value.
        /// </summary>
        public static bool TryGetOsmValue<T>(this OsmObject osmObject, string key, TryParseHandler<T> parser, out T value)
        {
            // The && chain stops at the first failure, so the parser runs only on a non-null tag
            // value, and value stays default when the tag is absent.
            value = default;
            return osmObject.Tags != null && osmObject.Tags.TryGetValue(key, out string text) && text != null &&
                   parser(text.Trim(), out value);
        }

        /// <summary>
        /// The "height" tag (or the older "building:height"): "12", "12.5 m", "0.1 km", "40'",
        /// "40 ft", "10'6\"".
        /// </summary>
        public static bool TryGetHeight(this OsmObject osmObject, out Meter height) =>
            TryGetLength(osmObject, HeightKeys, out height);

        /// <summary>
        /// The "min_height" tag (or "building:min_height"), in the forms of TryGetHeight.
        /// </summary>
        public static bool TryGetMinHeight(this OsmObject osmObject, out Meter height) =>
            TryGetLength(osmObject, MinHeightKeys, out height);

        /// <summary>
        /// The "roof:shape" tag mapped to the roof shapes that can be built; other shapes give
        /// false and None.
        /// </summary>
        public static bool TryGetRoofType(this OsmObject osmObject, out RoofType roofType)
        {
            roofType = RoofType.None;
            foreach (string key in RoofShapeKeys)
            {
                // A recognised value under an earlier key wins; an unknown shape under
                // "roof:shape" still lets "building:roof:shape" be tried.
                if (osmObject.Tags != null && osmObject.Tags.TryGetValue(key, out string value) && value != null &&
                    RoofShapes.TryGetValue(value.Trim().ToLowerInvariant(), out roofType))
                {
                    return true;
                }
            }

            // A failed dictionary lookup writes default(RoofType) into roofType, so it is reset to
            // None explicitly before returning false.
            roofType = RoofType.None;
            return false;
        }

        /// <summary>
        /// The "building:colour" tag (else "colour"): "#rgb", "#rrggbb", "#rrggbbaa" or a CSS
        /// colour name ("grey", "light grey", "dark_red"...). Without a readable colour it gives
        /// false and white.
        /// </summary>
        public static bool TryGetColor(this OsmObject osmObject, out Color color)
        {
            // Tries "building:colour", "building:color", "colour", then "color"; an unreadable
            // value under one key moves on to the next.
            foreach (string key in ColourKeys)
            {
                if (osmObject.Tags != null && osmObject.Tags.TryGetValue(key, out string value) &&
                    TryParseColour(value, out color))
                {
                    return true;
                }
            }

            // Needed even though TryParseColour already sets white, because with no tags the out
            // parameter would otherwise be unassigned.
            color = Color.white;
            return false;
        }

        /// <summary>
        /// The prefab named by the point's "prefab" tag, or null.
        /// </summary>
        public static GameObject GetGameObject(this OsmPoint osmPoint, IDatabase<GameObject> database)
        {
            // An empty name skips the database lookup; a name the database does not hold also
            // yields null.
            if (osmPoint.Tags != null && osmPoint.Tags.TryGetValue(PrefabTag, out string name) &&
                !string.IsNullOrEmpty(name) && database.TryGet(name, out GameObject gameObject))
            {
                return gameObject;
            }

            return null;
        }

        private static bool TryGetLength(OsmObject osmObject, string[] keys, out Meter length)
        {
            foreach (string key in keys)
            {
                if (osmObject.Tags != null && osmObject.Tags.TryGetValue(key, out string value) &&
                    TryParseLength(value, out length))
                {
                    return true;
                }
            }

            length = default;
            return false;
        }

        /// <summary>
        /// Examples: "12,5" becomes "12.5" and gives 12.5 m; "0.1 km" gives 100 m; "40 ft" gives
        /// Meter.FromFeet(40); "10'6\"" gives Meter.FromFeet(10.5); "-3" matches neither pattern
        /// and gives false.
        /// </summary>
        private static bool TryParseLength(string text, out Meter length)
        {
            length = default;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            text = text.Trim().Replace(',', '.');
            // Feet are tried first; a string with a feet mark can never match the metric pattern.
            Match match = FeetInches.Match(text);
            if (match.Success)
            {
                float feet = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                if (match.Groups[2].Success)
                {
                    // Inches are folded into feet before the single conversion, e.g. 6 in adds 0.5
                    // ft.
                    feet += float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) / 12f;
                }

                length = Meter.FromFeet(feet);
                return true;
            }

            match = NumberWithUnit.Match(text);
            if (!match.Success)
            {
                return false;
            }

            float value = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            // The unit group is empty when no unit was written, and then no case matches; km and
            // mi are scaled to metres.
            switch (match.Groups[2].Value.ToLowerInvariant())
            {
                case "km":
                    value *= 1000f;
                    break;
                case "mi":
                    value *= 1609.344f;
                    break;
            }

            length = new Meter(value);
            return true;
        }

        private static bool TryParseColour(string text, out Color color)
        {
            color = Color.white;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            // Lowercasing first lets names and hex digits match in any case.
            string value = text.Trim().ToLowerInvariant();
            if (value.StartsWith("#"))
            {
                return TryParseHex(value.Substring(1), out color);
            }

            // Spaces, underscores and hyphens are removed and "grey" becomes "gray", so "Light
            // Grey" and "dark_red" find "lightgray" and "darkred".
            string name = value.Replace(" ", "").Replace("_", "").Replace("-", "").Replace("grey", "gray");
            if (ColourNames.TryGetValue(name, out uint rgb))
            {
                color = FromRgb(rgb, 1f);
                return true;
            }

            // A bare six-character hex without "#" is tried only after the name lookup fails, so a
            // name always takes precedence.
            return value.Length == 6 && TryParseHex(value, out color);
        }

        /// <summary>
        /// Accepts 3, 4, 6 or 8 hex digits; 5 or 7 digits, or any non-hex character, give false and
        /// white.
        /// </summary>
        private static bool TryParseHex(string hex, out Color color)
        {
            color = Color.white;
            if (hex.Length == 3 || hex.Length == 4)
            {
                // Each digit is doubled, so "abc" becomes "aabbcc" and "f008" becomes "ff000088".
                var expanded = new char[hex.Length * 2];
                for (int i = 0; i < hex.Length; i++)
                {
                    expanded[2 * i] = expanded[2 * i + 1] = hex[i];
                }

                hex = new string(expanded);
            }

            if ((hex.Length != 6 && hex.Length != 8) ||
                !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            {
                return false;
            }

            // With eight digits the low byte is alpha: "ff000080" gives red with alpha 128/255,
            // about 0.5.
            color = hex.Length == 6 ? FromRgb(value, 1f) : FromRgb(value >> 8, (value & 0xFF) / 255f);
            return true;
        }

        /// <summary>
        /// Only the low 24 bits are read, one byte per channel from red down to blue; the top byte
        /// is ignored.
        /// </summary>
        private static Color FromRgb(uint rgb, float alpha) =>
            new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, alpha);

        #endregion

        #region Geometry

        /// <summary>
        /// The geometry's points in world space, on the X/Z plane (x, z).
        /// </summary>
        public static List<Vector2> ConvertToUnitySpace(this OsmGeometry geometry, IPositionMapper positionMapper)
        {
            var result = new List<Vector2>();
            // A null geometry or a null point list gives an empty list, not an exception.
            if (geometry?.Points == null)
            {
                return result;
            }

            foreach (var point in geometry.Points)
            {
                Vector3 position = positionMapper.ToUnitySpace(point);
                // The mapped height is dropped; x and z become the 2D point.
                result.Add(new Vector2(position.x, position.z));
            }

            return result;
        }

        /// <summary>
        /// The outline and its holes as a world-space polygon. A tolerance above zero simplifies
        /// every ring (a ring that would collapse is kept as it is); forceClockWise turns the
        /// outline clockwise and the holes counter-clockwise.
        /// </summary>
        public static Polygon ToPolygon(this OsmPolygon osmPolygon, IPositionMapper positionMapper,
            float simplificationTolerance = 0, bool forceClockWise = false)
        {
            Polygon[] holes = null;
            if (osmPolygon.Holes != null && osmPolygon.Holes.Length > 0)
            {
                var holeList = new List<Polygon>();
                foreach (OsmGeometry hole in osmPolygon.Holes)
                {
                    List<Vector2> holeNodes = ToRing(hole, positionMapper, simplificationTolerance);
                    // A hole with fewer than three points after conversion and simplification is
                    // dropped, while the outline is kept whatever its size.
                    if (holeNodes.Count >= 3)
                    {
                        holeList.Add(new Polygon(holeNodes));
                    }
                }

                // When every hole was dropped the polygon gets null holes, as it does when the OSM
                // polygon has none.
                holes = holeList.Count > 0 ? holeList.ToArray() : null;
            }

            var polygon = new Polygon(ToRing(osmPolygon.Polygon, positionMapper, simplificationTolerance), holes);
            if (forceClockWise)
            {
                if (holes != null)
                {
                    foreach (Polygon hole in holes)
                    {
                        // Holes are turned counter-clockwise and the outline clockwise, the
                        // opposite winding to the outline.
                        Orient(hole, Orientation.CounterClockwise);
                    }
                }

                Orient(polygon, Orientation.Clockwise);
            }

            return polygon;
        }

        /// <summary>
        /// The footprint as a world-space polygon (see ToPolygon) with its GameObject anchor.
        /// </summary>
        public static UnitySpacePosition ToUnityObjectData(this OsmPolygon osmPolygon, IPositionMapper positionMapper,
            float simplificationTolerance = 0, bool forceClockWise = false)
        {
            return new UnitySpacePosition(osmPolygon.ToPolygon(positionMapper, simplificationTolerance, forceClockWise));
        }

        private static List<Vector2> ToRing(OsmGeometry geometry, IPositionMapper positionMapper, float tolerance)
        {
            List<Vector2> nodes = geometry.ConvertToUnitySpace(positionMapper);
            // A closed triangle already has four nodes with the first repeated, so shorter rings
            // are returned as they are.
            if (tolerance <= 0 || nodes.Count < 4)
            {
                return nodes;
            }

            // Closedness is recorded before simplifying, because only a closed input is checked
            // for collapse.
            bool closed = nodes[0] == nodes[nodes.Count - 1];
            List<Vector2> simplified = nodes.Simplify(tolerance, true);
            if (simplified == null || simplified.Count < 2)
            {
                return nodes;
            }

            // The repeated closing point is not counted: a simplified closed ring [A, B, A] has
            // two distinct points, so the original nodes are returned; an open input returns the
            // simplified list if it has at least two points.
            int distinct = simplified.Count - (simplified[0] == simplified[simplified.Count - 1] ? 1 : 0);
            return !closed || distinct >= 3 ? simplified : nodes;
        }

        private static void Orient(Polygon polygon, Orientation orientation)
        {
            // A NonOrientable polygon has no winding to correct and is left untouched.
            if (polygon.Orientation != orientation && polygon.Orientation != Orientation.NonOrientable)
            {
                polygon.ReverseNodes();
                // Refresh runs after ReverseNodes, once the node order has changed.
                polygon.Refresh();
            }
        }

        #endregion
    }
}
