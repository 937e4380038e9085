/*
 * Places tombstones on lands whose tags match one of the configured graveyard land types, or
 * rebuilds them from stored placement records. Fresh placement reads lands from the lands data
 * generator and scatters seeded random points over each land mesh. It snaps those points into rows
 * parallel to the land's longest foundation edge and records position, rotation and seed for each.
 * The record list is the shared state: serialization writes it out, deserialization fills it, and
 * a non-empty list at generation time makes the generator replay records instead of scattering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators
{
    public class GraveyardGenerator : CollidingMapObjectsGenerator, IHasResult<List<Tombstone>>, ISerializedGenerator
    {
        private readonly GraveyardConfig _config;
        /// <summary>
        /// Filled either by DeserializeGenerator before generation or by GenerateTombstones during
        /// it, and not cleared in this class.
        /// </summary>
        private readonly List<TombstoneData> _tombstonesData;

        [GeneratorInject(false)]private MapData _mapData;
        [GeneratorInject]private Databases.IDatabase<GameObject> _gameObjectsDatabase;
        [GeneratorInject(false)] private LandsDataGenerator _landsGenerator;
        
        
        private List<Tombstone> _tombstones;

        public GraveyardGenerator(GraveyardConfig config, IPositionMapper positionMapper, MapObjectsHolder mapObjectsHolder) : base(config)
        {
            _config = config;
            PositionMapper = positionMapper;
            _tombstonesData = new List<TombstoneData>();
            GraveyardParent = mapObjectsHolder.GetParent<Tombstone>();
        }


        private IPositionMapper PositionMapper { get; }
        private Transform GraveyardParent { get; }
        /// <summary>
        /// Null until GenerateAsync runs, then holds only the tombstones the world objects
        /// accepted.
        /// </summary>
        public List<Tombstone> GetResult() { return _tombstones; }
        
        
        private readonly struct TombstoneData
        {
            public readonly Vector3 Position;
            public readonly float Rotation;
            public readonly int Seed;

            public TombstoneData(Vector3 position, float rotation, int seed)
            {
                Position = position;
                Rotation = rotation;
                Seed = seed;
            }
        }

        /// <summary>
        /// Layout is the record count as an int, then per record x, y, z and rotation as floats and
        /// the seed as an int, 20 bytes each, so 3 records take 4 + 60 = 64 bytes.
        /// </summary>
        public byte[] SerializeGenerator()
        {
            MemoryStream memoryStream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(memoryStream))
            {
                writer.Write(_tombstonesData.Count);
                foreach (TombstoneData tombstoneData in _tombstonesData)
                {
                    writer.Write(tombstoneData.Position.x);
                    writer.Write(tombstoneData.Position.y);
                    writer.Write(tombstoneData.Position.z);
                    writer.Write(tombstoneData.Rotation);
                    writer.Write(tombstoneData.Seed);
                }
            }
            byte[] bytes = memoryStream.ToArray();
            memoryStream.Dispose();
            return bytes;
        }

        /// <summary>
        /// Appends to the existing records, so it must run before GenerateAsync for the replay path
        /// to be taken.
        /// </summary>
        public void DeserializeGenerator(byte[] bytes)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    float x = reader.ReadSingle();
                    float y = reader.ReadSingle();
                    float z = reader.ReadSingle();
                    float rotation = reader.ReadSingle();
                    int seed = reader.ReadInt32();
                    _tombstonesData.Add(new TombstoneData(new Vector3(x, y, z), rotation, seed));
                }
            }
        }

        protected override MapObjectsGeneratorConfig GetConfig() { return _config; }

        protected override Task GenerateAsync(CancellationToken token)
        {
            _tombstones = new List<Tombstone>();
            // Any stored record selects replay; an empty list means fresh placement on lands.
            if (_tombstonesData.Count == 0)
                GenerateGraveyardAtLands();
            else GenerateGraveyardFromData();
            Progress = 1;
            return Task.CompletedTask;
        }

        private void GenerateGraveyardAtLands()
        {
            foreach (LandData land in _landsGenerator.GetLands())
            {
                GraveyardConfig.GraveyardLand graveyardLand =
                    _config.GenerateAtLandTypes.FirstOrDefault(l => land.Tags.ContainsOsmTag(l.LandTag));
                // Lands with no matching graveyard type, or a type with an empty tag key, get no
                // tombstones.
                if (!string.IsNullOrEmpty(graveyardLand.LandTag.Key))
                {
                    Segment2 longestEdge = GetFoundationPolygon(land).GetLongestEdge();
                    GenerateTombstones(RandomPositionsInLand(land, graveyardLand.Density), (Line2)longestEdge);
                }
            }
            Progress = 0.5f;
        }

        private IEnumerable<Vector2> RandomPositionsInLand(LandData landData, float density)
        {
            var draftMesh = landData.GetMeshDraft();

            // Point count scales with area: a foundation surface of 5000 at density 2 gives 5000 ×
            // 0.001 × 2 = 10 points.
            int count = Mathf.RoundToInt(GetFoundationPolygon(landData).SurfaceWithoutHoles * 0.001f * density);

            // Seeding with the land's OSM id makes the same land yield the same points on every
            // run.
            Random random = Random.CreateFromIndex((uint)landData.OsmId);
            return Utils.Geometry.GeometryUtility.GetRandomPointsInPolygon(draftMesh.vertices.ToVectors2XZ(), draftMesh.triangles,
                count, random);
        }


        private Polygon GetFoundationPolygon(LandData landData) { return landData.UnitySpacePosition.FoundationPolygon; }

        private void GenerateGraveyardFromData()
        {
            // Kept as float so i/count divides in floating point; with 100 records, i = 50 gives
            // progress 0.5 + 0.25 = 0.75.
            float count = _tombstonesData.Count;
            for (int i = 0; i < count; i++)
            {
                TombstoneData tData = _tombstonesData[i];
                Tombstone tombstone = CreateTombstone(tData.Position, Random.CreateFromIndex((uint)tData.Seed), tData.Rotation);
                if (AddMapObject(tombstone))
                {
                    _tombstones.Add(tombstone);
                    Progress = 0.5f + i/count/2;
                }
            }
        }


        private void GenerateTombstones(IEnumerable<Vector2> positions, Line2 alignementLine)
        {
            // The seed advances only when an object is accepted, so a rejected position's seed is
            // reused by the next position.
            int randomSeedIndex = 0;
            foreach (Vector2 position2 in positions)
            {
                Vector2 closest = Closest.PointLine(position2, alignementLine);
                Vector2 diff = new Vector2(position2.x - closest.x, position2.y - closest.y);
                // Moves the point toward the line so its distance becomes a whole multiple of
                // RowWidth: at distance 7.3 with RowWidth 2 the remainder 1.3 is removed, leaving
                // 6.
                float remainder = diff.magnitude % _config.RowWidth;
                Vector3 position = (position2 - diff.normalized * remainder).ToVector3XZ();
                float rotation = Utils.Geometry.GeometryUtility.GetAngle(alignementLine.origin, closest, closest + new Vector2(1, 0));
                // The record is stored before the acceptance check, so rejected positions are also
                // serialized and replayed.
                _tombstonesData.Add(new TombstoneData(position, rotation, randomSeedIndex));
                Tombstone tombstone = CreateTombstone(position, Random.CreateFromIndex((uint)randomSeedIndex), rotation);
                if (AddMapObject(tombstone))
                {
                    _tombstones.Add(tombstone);
                    randomSeedIndex++;
                }
            }
        }


        private Tombstone CreateTombstone(Vector3 position, Random random, float? rotation = null)
        {
            // Random is a struct passed by ref, so drawing the draft advances this copy before the
            // rotation and scale draws; a replayed record with the same seed and a given rotation
            // repeats the same draft and scale.
            MapObjectDraft tombstoneDraft = GetRandomTombstone(ref random);
            // A missing rotation is replaced by a random angle.
            rotation ??= random.NextFloat(0, 360);
            Meter tombScale = random.NextMeter(tombstoneDraft.MINSize, tombstoneDraft.MAXSize);
            return new Tombstone(tombstoneDraft, position, tombScale, rotation.Value, PositionMapper.MetricUnits)
            {
                GameObjectParent = GraveyardParent,
            };
        }

        private MapObjectDraft GetRandomTombstone(ref Random random)
        {
            return _config.TombstoneSet.Tombstones.GetRandomElement(ref random);
        }

        public IEnumerable<Utils.Collections.IBoundingBoxUser> GetQuadTreeObjects() { return _tombstones; }
    }
}
