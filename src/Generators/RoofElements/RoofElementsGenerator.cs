/*
 * Places roof decorations on buildings. GenerateAsync does nothing and only reports completion;
 * the work happens in GenerateRoofElements, called once per building. That method recurses into
 * building parts, picks the eligible drafts using the building's random state, builds one grid per
 * draft over the foundation at roof height, and then repeatedly asks each grid's strategy to place
 * elements. Each placed element is added to the building and is sent either to instanced-draw data
 * or to ordinary map objects. Positions near new elements are then blocked in the other grids, and
 * the shared _drafts set is cleared for each building.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.RoofElements
{
    public class RoofElementsGenerator : MapObjectsGenerator
    {
        /// <summary>
        /// Reused across calls and cleared at the start of each building's draft selection.
        /// </summary>
        private readonly HashSet<RoofElementDraft> _drafts = new HashSet<RoofElementDraft>();

        [GeneratorInject(false)] private readonly RoofElementsConfig _config;
        [GeneratorInject(false)] private readonly MeshesDrawersData _meshesDrawersData;
        [GeneratorInject(false)] private readonly IPositionMapper _positionMapper;

        private readonly Transform _parent;
        public RoofElementsGenerator(MapObjectsHolder mapObjectsHolder)
        {
            // Every element this generator creates is parented under the holder's parent for
            // RoofElement.
            _parent = mapObjectsHolder.GetParent<RoofElement>();
        }
        
        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        /// <summary>
        /// Completes at once with full progress; roof elements come only from GenerateRoofElements.
        /// </summary>
        protected override Task GenerateAsync(CancellationToken token)
        {
            Progress = 1f;
            return Task.CompletedTask;
        }
        

        public void GenerateRoofElements(Building building)
        {
            // The surface check runs before the parts are handled, so a small building skips its
            // parts too, and each part is checked again against its own surface.
            if (building.Data.Surface < _config.minSurface)
            {
                return;
            }
            
            // A building with parts gets elements only on its parts, never on the whole outline.
            if (building.BuildingsParts.Count > 0)
            {
                foreach (var buildingsPart in building.BuildingsParts)
                {
                    GenerateRoofElements(buildingsPart);
                }
                return;
            }
            
            _drafts.Clear();
            
            var buildingData = building.Data;
            // Unity.Mathematics.Random is a struct, so GetDrafts and GetGrids each get a copy that
            // starts from this same state.
            var random =buildingData.GetRandom();
            GetDrafts(buildingData,random);

            
            if (_drafts.Count <= 0)
            {
                return;
            }
            
            var grids = GetGrids(_drafts, buildingData,random);

            
            // Shared by every strategy run for this building.
            var occupiedSpaces = new List<Bounds>();

            
            var generatedElements = 0;
            
            int iterationCounter = 0;
            
            while (grids.Count != 0)
            {
                iterationCounter++;
                
                // Caps the outer passes at ten; elements already placed stay on the building.
                if (iterationCounter > 10)
                {
                    Debug.Log($"Stopped generating roof elements for Building : {building.Data.OsmId}, too many iteration");
                    return;
                }
                
                // Walks backwards so RemoveAt does not skip the next grid. Grids are sorted by
                // ascending priority, so the highest priority value is handled first in each pass.
                for (int i = grids.Count - 1; i >= 0; i--)
                {
                    if (!grids[i].HasAvailablePosition())
                    {
                        grids.RemoveAt(i);
                        continue;
                    }

                    var elements = GenerateElements(grids[i], building,occupiedSpaces,random);
                    building.RoofElements.AddRange(elements);
                    
                    // GenerateElements receives random by value, so advancing it here gives the
                    // next grid's strategy a different starting state.
                    random.NextBool();

                    generatedElements += elements.Count;
                    
                    // Blocks cells near the new elements in every other grid; the grid that
                    // produced them is skipped.
                    for (int j = 0; j < grids.Count; j++)
                    {
                        if (j == i)
                        {
                            continue;
                        }
                        grids[j].MarkPositionAsOccupyCloseTo(elements);
                        
                    }
                }

                // Checked only after a full pass. With a target of 5, a first pass that places 3
                // leads to another pass. A target of 0 stops after the first pass.
                if (generatedElements >= _config.MinimalElementsCount)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The ref passed to GetGenerationStrategy advances only this method's copy of random.
        /// </summary>
        private IList<MapObjects.RoofElement> GenerateElements(RoofElementsGrid grid, Building building, List<Bounds> occupiedSpaces,Random random)
        {
            var strategy = grid.ElementDraft.GetGenerationStrategy(
                _parent, 
                grid,
                _positionMapper.MetricUnits,
                building,  ref random,
                occupiedSpaces);
            
            var elements = strategy.Generate();

            foreach (var element in elements)
            {
                AddRoofElement(element);
            }

            return elements;

        }
        
        private void GetDrafts(BuildingData buildingData, Random random)
        {
            var typesBought = new HashSet<string>();
            
            // The shuffle makes the winner among same-type drafts depend on the random state.
            foreach (var draft in _config.RoofElements.Shuffle(ref random))
            {
                bool isSameTypeAsAnotherDraft = typesBought.Contains(draft.Type);
                bool isRoofTypeNotSuit = !draft.RoofTypes.Contains(buildingData.RoofConfig.RoofType);
                if (isSameTypeAsAnotherDraft || isRoofTypeNotSuit)
                {
                    continue;
                }
                
                // A draft rejected by its surface range reserves no type, so a later draft of the
                // same type can still be chosen.
                if (buildingData.Surface >= draft.MinSurfaceToAppear && buildingData.Surface <= draft.MaxSurfaceToAppear)
                {
                    typesBought.Add(draft.Type);
                    _drafts.Add(draft);
                }
            }
        }

        private void AddRoofElement(MapObjects.RoofElement element)
        {
            // Each element goes either to instanced drawing or to map objects, never both.
            if (_config.EnableDrawMeshInstanced)
            {
                _meshesDrawersData.Add(element);
                return;
            }

            AddMapObject(element);
        }

        private List<RoofElementsGrid> GetGrids(IEnumerable<RoofElementDraft> elements, BuildingData data, Random random)
        {
            var grids = new List<RoofElementsGrid>();


            Polygon foundationPolygon = data.UnitySpacePosition.FoundationPolygon;
            
            // Foundations with three or fewer nodes get no grids. If Nodes is null, the lifted
            // comparison is false and the method continues.
            if (foundationPolygon.Nodes?.Count <= 3)
            {
                return grids;
            }
            
            // OrderBy is stable, so drafts with equal priority keep their input order.
            var sortedDrafts =
                elements.OrderBy(d => d.Priority);

            foreach (var draft in sortedDrafts)
            {
                var tileSize = draft.GetSize(_positionMapper.MetricUnits);

                
                var elementSize = new Vector2(tileSize.x, tileSize.z);
                var grid = RoofElementsGrid.CreateGridForPolygon(draft, foundationPolygon, elementSize,random);
                
                // Raises the grid to MinHeight + Height; for example, 3 and 10 put it 13 units up.
                grid.MoveBy(Vector3.up * (data.MinHeight + data.Height));
                
                grids.Add(grid);
            }

            return grids;
        }
    }
}
