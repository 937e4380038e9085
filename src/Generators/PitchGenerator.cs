/*
 * Turns land areas into pitch objects, one land at a time, in the order LandsDataGenerator yields
 * them for the configured tags. Each land is given a pitch type by its sport tag, then fitted with
 * a rectangle lined up with its longest outline edge. A pitch enters _pitches, which GetResult
 * returns, only when AddMapObject accepts it. The list is filled during GenerateAsync, so
 * GetResult is empty until then.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    /// <summary>
    /// Places a pitch on every land with one of the configured tags: the pitch type whose sport
    /// matches the land's sport tag (its first value when it lists several), or else a type with
    /// an empty or "any" sport; a land with neither gets none. The pitch rectangle is the
    /// outline's extent along its longest edge and across it, the length being the longer side.
    /// </summary>
    public class PitchGenerator : CollidingMapObjectsGenerator, IHasResult<List<Pitch>>
    {
        [GeneratorInject(false)] private LandsDataGenerator _landsDataGenerator;

        private readonly PitchGeneratorConfig _config;
        private readonly IPositionMapper _positionMapper;
        private readonly Transform _parent;
        /// <summary>
        /// GetResult hands out this same list rather than a copy, so changes made by callers show
        /// up here.
        /// </summary>
        private readonly List<Pitch> _pitches = new List<Pitch>();

        public PitchGenerator(PitchGeneratorConfig config, IPositionMapper positionMapper, MapObjectsHolder mapObjectsHolder)
            : base(config)
        {
            _config = config;
            _positionMapper = positionMapper;
            _parent = mapObjectsHolder.GetParent<Pitch>();
        }

        public List<Pitch> GetResult()
        {
            return _pitches;
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            // Tracks lands already handled, so a land yielded more than once is only turned into a
            // pitch on its first appearance.
            var done = new HashSet<LandData>();
            // The altitude is the same for every pitch, so it is converted to world units once,
            // before the loop.
            float altitude = _config.Altitude.AsWorldUnits(_positionMapper);
            foreach (LandData land in _landsDataGenerator.GetLands(_config.GenerateAtTags))
            {
                token.ThrowIfCancellationRequested();
                if (!done.Add(land))
                {
                    continue;
                }

                PitchType pitchType = FindPitchType(land);
                // If the chosen type has no prefab, the land gets no pitch and no fallback is
                // tried: FindPitchType has already returned its answer.
                if (pitchType?.PitchPrefab == null)
                {
                    continue;
                }

                Pitch pitch = CreatePitch(land, pitchType, altitude);
                // A null pitch means the outline could not be fitted. Either way, a pitch is
                // recorded only when AddMapObject reports success.
                if (pitch != null && AddMapObject(pitch))
                {
                    _pitches.Add(pitch);
                }
            }

            return Task.CompletedTask;
        }

        private PitchType FindPitchType(LandData land)
        {
            string sport = null;
            if (land.Tags.TryGetValue("sport", out string sports) && !string.IsNullOrEmpty(sports))
            {
                // Only the first of several semicolon-separated sports counts: "tennis;basketball"
                // yields "tennis".
                sport = sports.Split(';')[0].Trim();
            }

            PitchType fallback = null;
            foreach (PitchType pitchType in _config.PitchTypes ?? Array.Empty<PitchType>())
            {
                if (pitchType == null)
                {
                    continue;
                }

                // An exact sport match returns at once, even when a fallback type came earlier in
                // the list.
                if (sport != null && string.Equals(pitchType.SportTag, sport, StringComparison.OrdinalIgnoreCase))
                {
                    return pitchType;
                }

                // The fallback is the first type in list order whose sport is empty or "any".
                // Later ones of that kind are ignored.
                if (fallback == null && (string.IsNullOrEmpty(pitchType.SportTag) ||
                                         string.Equals(pitchType.SportTag, "any", StringComparison.OrdinalIgnoreCase)))
                {
                    fallback = pitchType;
                }
            }

            return fallback;
        }

        private Pitch CreatePitch(LandData land, PitchType pitchType, float altitude)
        {
            List<Vector2> nodes = land.UnitySpacePosition.FoundationPolygon.Nodes;
            // Fewer than three nodes enclose no area.
            if (nodes.Count < 3)
            {
                return null;
            }

            Vector2 along = GeometryUtility.GetLongestEdge(nodes).Direction;
            // A zero direction comes from a degenerate longest edge and gives no axis to measure
            // along.
            if (along == Vector2.zero)
            {
                return null;
            }

            // This is along turned a quarter turn counter-clockwise, so the two axes are
            // perpendicular.
            Vector2 across = new Vector2(-along.y, along.x);
            float minAlong = float.MaxValue, maxAlong = float.MinValue, minAcross = float.MaxValue, maxAcross = float.MinValue;
            foreach (Vector2 node in nodes)
            {
                float a = Vector2.Dot(node, along);
                float c = Vector2.Dot(node, across);
                minAlong = Mathf.Min(minAlong, a);
                maxAlong = Mathf.Max(maxAlong, a);
                minAcross = Mathf.Min(minAcross, c);
                maxAcross = Mathf.Max(maxAcross, c);
            }

            float length = maxAlong - minAlong;
            float width = maxAcross - minAcross;
            // For the outline (0,0),(4,0),(4,2),(0,2) with along (1,0): the along extent is 0..4
            // and the across extent is 0..2. That gives length 4, width 2 and center (2,1).
            Vector2 center = along * ((minAlong + maxAlong) * 0.5f) + across * ((minAcross + maxAcross) * 0.5f);
            Vector2 direction = along;
            // With an along extent of 3 and an across extent of 5, the values swap to length 5 and
            // width 3, and the pitch faces across.
            if (width > length)
            {
                (length, width) = (width, length);
                direction = across;
            }

            return new Pitch(land.OsmId, pitchType, new Vector3(center.x, altitude, center.y), direction, length, width,
                _positionMapper.MetricUnits)
            {
                GameObjectParent = _parent
            };
        }
    }
}
