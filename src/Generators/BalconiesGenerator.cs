/*
 * Adds balconies or scaffoldings to the walls of qualifying buildings. The scheduled GenerateAsync
 * pass only reports completion, and the real work runs when GenerateBalconyAsync is called with
 * the buildings generator, which it stores for the later helpers. For each building,
 * GenerateBalconies makes one scaffolding-or-balconies choice and drops walls that are too close
 * to a neighbour's wall or that carry an entrance. Create then walks along each remaining wall,
 * placing drafts in columns. CreateBalconyColumn stacks one balcony per row in each column and
 * registers it with both the building and the renderer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData.Interfaces;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Metrics;
using MapOperator.Runtime.Generators.Buildings;
using MapOperator.Runtime.Generators.Interfaces;
using RBush;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators
{
    public class BalconiesGenerator : MapObjectsGenerator
    {
        [GeneratorInject(false)] private readonly BalconyGeneratorConfig _config;
        [GeneratorInject(false)] private readonly MeshesDrawersData _meshesDrawersData;
        [GeneratorInject(false)] private readonly Navigation.RoadsGraphGenerator _roadsGraphGenerator;
        /// <summary>
        /// Assigned by GenerateBalconyAsync and read by GenerateBalconies for the building list and
        /// the spatial tree, so GenerateBalconyAsync must run before any balcony work.
        /// </summary>
        private BuildingsGenerator _buildingsGenerator;
        private readonly Transform _parent;
        [GeneratorInject(false)] private readonly IPositionMapper _positionMapper;

        public BalconiesGenerator(MapObjectsHolder holder)
        {
            // This transform becomes the GameObjectParent of every balcony created here.
            _parent = holder.GetParent<Balcony>();
        }

        protected override MapObjectsGeneratorConfig GetConfig() => _config;

        protected override async Task GenerateAsync(CancellationToken token)
        {
            // No balconies are made in this pass; they come only from GenerateBalconyAsync.
            Progress = 1;
        }

        /// <summary>
        /// Works synchronously and returns an already completed ValueTask. Cancellation is checked
        /// after each building, so the building being processed when cancellation is requested
        /// still gets all its balconies.
        /// </summary>
        public ValueTask GenerateBalconyAsync(BuildingsGenerator buildingsGenerator, CancellationToken token)
        {
            _buildingsGenerator = buildingsGenerator;
            float buildingsGenerated = 0;

            for (var i = 0; i < _buildingsGenerator.Buildings.Count; i++)
            {
                var building = _buildingsGenerator.Buildings[i];
                // Height is converted from world units to meters before comparison, and both
                // height bounds are exclusive: a building exactly at MinHeight or MaxHeight is
                // skipped.
                if (building.Data.IsOnGround && building.Data.Surface > _config.BuildingMinSurface
                                             && _positionMapper.MetricUnits.WorldUnitsToMeter(building.Data.Height) >
                                             _config.MinHeight
                                             && _positionMapper.MetricUnits.WorldUnitsToMeter(building.Data.Height) <
                                             _config.MaxHeight)
                    GenerateBalconies(building);

                token.ThrowIfCancellationRequested();
                // Every visited building advances progress, including the skipped ones, so
                // progress moves evenly per building rather than per balcony.
                Progress = (buildingsGenerated += 1) / _buildingsGenerator.GetBuildingCount();
            }

            return default;
        }


        private void GenerateBalconies(Building building)
        {
            Random random = building.Data.GetRandom();
            // One draw decides for the whole building: either every kept wall gets scaffoldings or
            // every kept wall gets balconies.
            bool withScaffoldings = random.NextFloat() < _config.BuildingWithScaffoldingsProbability;
            // The search box is the building's AABB scaled by 1.2, so the result also contains the
            // building itself, which the loop below skips.
            IReadOnlyList<Building> nearbyBuildings =
                _buildingsGenerator.GetBuildingsTree().Search(building.AABB.Scale(1.2f));
            var edges = building.Data.UnitySpacePosition.FoundationPolygon.GetEdges();
            foreach (var wall in edges)
            {
                var tooCloseToAnotherWall = false;

                foreach (var otherBuilding in nearbyBuildings)
                {
                    if (building == otherBuilding) continue;
                    var otherEdges = otherBuilding.Data.UnitySpacePosition.FoundationPolygon.GetEdges();
                    foreach (var otherWall in otherEdges)
                    {
                        //Distance.PointSegment secondary param must be shortest to take the clostest point
                        float distance = wall.Length > otherWall.Length? 
                            Distance.PointSegment(otherWall.Center, wall) : 
                            Distance.PointSegment(wall.Center, otherWall);
                        
                        // A wall counts as too close only when both tests fall below
                        // MinDistance2OtherWall: the nearest distance between the two segments,
                        // and the distance from the shorter wall's centre to the longer wall.
                        // Example: walls along x from 0 to 10 and along z from 0 to 4 touch at the
                        // corner, so their segment distance is 0. The shorter wall's centre (0,2)
                        // lies 2 from the other wall, so they are flagged only if the threshold
                        // exceeds 2.
                        if (Distance.SegmentSegment(wall, otherWall)
                            < _config.MinDistance2OtherWall.AsWorldUnits(_positionMapper))
                        {
                            if (distance < _config.MinDistance2OtherWall.AsWorldUnits(_positionMapper))
                            {
                                tooCloseToAnotherWall = true;
                                // This only leaves the loop over the other building's edges; the
                                // check after it stops the search over the remaining buildings.
                                break;
                            }
                        }
                    }

                    if (tooCloseToAnotherWall) break;
                }

                bool containsEntrance = false;
                // An entrance within 0.2 world units of the wall marks it; further matches do not
                // change the result.
                foreach (Entrance entrance in building.Entrances)
                    if (Distance.PointSegment(entrance.Position.ToVector2XZ(), wall) < 0.2f)
                    {
                        containsEntrance = true;
                    }

                // && binds tighter than ||, so walls near another building are always skipped,
                // while walls with an entrance are skipped only when the building has no
                // scaffoldings.
                if (containsEntrance && !withScaffoldings || tooCloseToAnotherWall) continue;
                Create(wall, building, random, withScaffoldings);
            }
        }


        /// <summary>
        /// Columns run from the edge start: the first centre sits one ColumnsDistance plus half a
        /// draft width in, and each step adds the other half width and another ColumnsDistance.
        /// Example: edge length 20, ColumnsDistance 1, draft width 4 gives centres at 3, 8 and 13;
        /// after the third column only 5 units are free, which is not more than 6, so the loop
        /// ends.
        /// </summary>
        private void Create(Segment2 edge, Building building, Random random, bool hasScaffoldings)
        {
            float availableLength = edge.Length;
            BalconyDraft draftToSpawn = null;
            if (hasScaffoldings)
            {
                if (EnoughSpaceForBalcony(_config.ScaffoldingDraft, availableLength))
                    draftToSpawn = _config.ScaffoldingDraft;
            }
            else
            {
                draftToSpawn = GetBalconyFittingWall(building.Height, edge.Length, availableLength, random);
            }

            float columnXPosition = _config.ColumnsDistance.AsWorldUnits(_positionMapper);

            while (draftToSpawn != null)
            {
                columnXPosition += 0.5f * draftToSpawn.Bounds.size.x;

                // Scaffolding columns are always built. A balcony column is built only when the
                // draw exceeds EmptyColumnProbability, yet an empty column still uses up its
                // width.
                if (random.NextFloat() > _config.EmptyColumnProbability || hasScaffoldings)
                    CreateBalconyColumn(columnXPosition, draftToSpawn, edge, building);

                // The free length is measured from the right side of the column just placed. The
                // gap before the next column is covered because EnoughSpaceForBalcony requires two
                // ColumnsDistance gaps.
                availableLength = edge.Length - (columnXPosition + draftToSpawn.Bounds.size.x * 0.5f);
                columnXPosition += 0.5f * draftToSpawn.Bounds.size.x +
                                   _config.ColumnsDistance.AsWorldUnits(_positionMapper);

                if (hasScaffoldings)
                    draftToSpawn = EnoughSpaceForBalcony(_config.ScaffoldingDraft, availableLength)
                        ? _config.ScaffoldingDraft
                        : null;
                else
                    draftToSpawn = GetBalconyFittingWall(building.Height, edge.Length, availableLength, random);
            }
        }

        /// <summary>
        /// Keeps the configured balconies that fit the free length and whose wall length and height
        /// limits, converted to world units, strictly contain the wall. It picks one through a
        /// WeightedSet, or returns null when none qualify, which ends the loop in Create.
        /// </summary>
        private BalconyDraft GetBalconyFittingWall(float wallHeight, float wallLength, float freeLength, Random random)
        {
            WeightedSet<BalconyDraft> availableBalconies = new(
                _config.BalconiesSet.Balconies
                    .Where(b => EnoughSpaceForBalcony(b, freeLength) &&
                                (wallLength > b.MinWallLength.AsWorldUnits(_positionMapper)) &&
                                (wallHeight > b.MinWallHeight.AsWorldUnits(_positionMapper)) &&
                                (wallLength < b.MaxWallLength.AsWorldUnits(_positionMapper)) &&
                                (wallHeight < b.MaxWallHeight.AsWorldUnits(_positionMapper))
                    ).ToList()
            );
            return availableBalconies.Count > 0 ? availableBalconies.GetRandomElement(ref random) : null;
        }

        private bool EnoughSpaceForBalcony(BalconyDraft balcony, float availableLength)
        {
            // This is a strict test with a gap on each side: a width of 4 and a ColumnsDistance of
            // 1 need more than 6 units of available length.
            return balcony.Bounds.size.x + 2 * _config.ColumnsDistance.AsWorldUnits(_positionMapper) < availableLength;
        }

        /// <summary>
        /// Level n sits at n * RowsDistance, and levels are added while that height in meters stays
        /// below building height times MaxHeightAsWallFraction. Example: a 20 m building with
        /// fraction 0.8 allows 16 m; with a 3 m row distance this gives levels 0 to 5, and level 0
        /// is skipped when the draft does not start on the ground.
        /// </summary>
        private void CreateBalconyColumn(float columnXPosition, BalconyDraft draft, Segment2 wall, Building building)
        {
            Vector3 position = wall.GetPoint(columnXPosition / wall.Length).ToVector3XZ();
            // The rotation points from the column point toward the wall's start and is then turned
            // 90 degrees about Y.
            Quaternion rotation = (position.ToVector2XZ().LookAt(wall.a)) * Quaternion.Euler(0, 90, 0);
            Meter buildingHeight = _positionMapper.MetricUnits.WorldUnitsToMeter(building.Data.Height *
                                                                                 _config.MaxHeightAsWallFraction);
            int level = 0;

            while (buildingHeight > (Meter)level * _config.RowsDistance)
            {
                if (level == 0 && !draft.StartOnGround)
                {
                    level++;
                    continue;
                }

                Vector3 balconyPosition = new(position.x, _config.RowsDistance.AsWorldUnits(_positionMapper) * level,
                    position.z);

                Balcony balcony = new(draft, balconyPosition, rotation, Vector3.one) { GameObjectParent = _parent };

                building.Balconies.Add(balcony);
                
                // Each balcony goes either to the GPU mesh drawers or to this generator's map
                // objects, never both; the building's list always gets it.
                if (_config.UseGpuInstantiating) _meshesDrawersData.Add(balcony);
                else AddMapObject(balcony);

                level++;
            }
        }
    }
}
