/*
 * Builds building map objects from the tile's OSM building data and keeps them in a list, an id
 * lookup and an R-tree. It passes them to the injected entrance, roof, balcony, banner and POI
 * generators. GenerateBuildingsAsync creates buildings, bulk-loads the tree, and can merge parts
 * into outlines through BuildingsMerger and prune leftovers. It then adds each building's mesh,
 * extras and map object. Serialized mesh drafts are cached per id, so a later run restored by
 * DeserializeGenerator can reuse them. Each mesh is also drawn into a 512 by 512 command buffer on
 * the main thread.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Collision;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Building;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Converters;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Generators.Entrances;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Generators.RoofElements;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Poi;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Mesh;
using MapOperator.Runtime.Utils.Metrics;
using MapOperator.Runtime.Utils.Threads;
using RBush;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MapOperator.Runtime.Generators.Buildings
{
    public partial class BuildingsGenerator : CollidingMapObjectsGenerator, IHasResult<RTree<Building>>, ISerializedGenerator
    {
        public IReadOnlyList<Building>               Buildings => _buildings;
        

        /// <summary>
        /// Lookup from OSM id to the first building created with it; relation resolution finds
        /// members through it.
        /// </summary>
        private readonly Dictionary<long, Building> _osmIdToBuilding   = new Dictionary<long, Building>();
        private readonly List<Building>             _buildings         = new List<Building>();
        private readonly Transform                  _buildingsParent;
        /// <summary>
        /// Serialized mesh drafts keyed by id; filled in AddBuildings, written by
        /// SerializeGenerator and restored by DeserializeGenerator.
        /// </summary>
        private readonly Dictionary<long, byte[]>   _cachedMeshes      = new Dictionary<long, byte[]>();

        [GeneratorInject(false)]
        private readonly MapData                    _mapData;
        [GeneratorInject(false)]
        private readonly PoisDataGenerator          _poisDataGenerator;
        [GeneratorInject(true)]
        private readonly EntrancesGenerator         _entrancesGenerator;
        [GeneratorInject(true)]
        private readonly RoofElementsGenerator      _roofElementsGenerator;
        [GeneratorInject(true)]
        private readonly BalconiesGenerator         _balconiesGenerator;
        [GeneratorInject(true)]
        private readonly PoiBannersGenerator        _bannersGenerator;
        private readonly BuildingsConfig            _config;
        private readonly IPositionMapper            _positionMapper;
        private readonly IUsedPoiProvider           _usedPoiProvider;
        private readonly Rect                       _mapBound;
        private readonly RTree<Building>            _tree= new RTree<Building>();

        private float                               _buildingsCount;
        private OsmTaggedGeometryToBuildingConverter _osmObjectsConverter;
        private IEnumerable<OsmBuilding>             DataTileBuildings { get; set; }
        public MapCommandBuffer                      BuildingCommandBuffer;
        
        /// <summary>
        /// Tallest building height seen in AddBuildings; it never reports less than its starting
        /// value of 4.
        /// </summary>
        public float HightestBuilding { get; private set; } = 4f;
        private readonly BuildingsMerger            _buildingsMerger = new BuildingsMerger();

        public BuildingsGenerator(
            BuildingsConfig config, 
            IMapBoundProvider mapBoundProvider, 
            IPositionMapper positionMapper,
            MapObjectsHolder mapObjectsHolder,
            OrthographicalTextureDrawer orthographicalTextureDrawer,
            IUsedPoiProvider usedPoiProvider) : base(config)
        {
            _config = config;
            _positionMapper = positionMapper;
            _usedPoiProvider = usedPoiProvider;
            _mapBound = mapBoundProvider.GetBound();
            _buildingsParent = mapObjectsHolder.GetParent<Building>();
            // A 512 by 512 command buffer into which each building mesh is drawn later on the main
            // thread.
            BuildingCommandBuffer = orthographicalTextureDrawer.GetCommandBuffer(512,512);
        }
        public RTree<Building> GetResult() => _tree;

        /// <summary>
        /// Layout is an Int32 entry count, then for each entry the Int64 id, the Int32 byte length
        /// and the raw bytes; DeserializeGenerator reads the same order. MemoryStream.ToArray still
        /// works after the writer closes the stream.
        /// </summary>
        public byte[] SerializeGenerator()
        {
            MemoryStream memoryStream = new MemoryStream();
            using (BinaryWriter bw = new BinaryWriter(memoryStream))
            {
                bw.Write(_cachedMeshes.Count);
                foreach (KeyValuePair<long,byte[]> keyValuePair in _cachedMeshes)
                {
                   bw.Write(keyValuePair.Key);
                   bw.Write(keyValuePair.Value.Length);
                   bw.Write(keyValuePair.Value);
                }
            }
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Adds entries to the existing cache. Dictionary.Add throws on an id already present, so
        /// ids in the data must not repeat or clash with ones already cached.
        /// </summary>
        public void DeserializeGenerator(byte[] bytes)
        {
            MemoryStream memoryStream = new MemoryStream(bytes);
            using (BinaryReader br = new BinaryReader(memoryStream))
            {
                int count = br.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    long id = br.ReadInt64();
                    int meshLength = br.ReadInt32();
                    byte[] meshBytes = br.ReadBytes(meshLength);
                    _cachedMeshes.Add(id,meshBytes);
                }
            }
        }

        protected override MapObjectsGeneratorConfig GetConfig() => _config;
        /// <summary>
        /// Takes the building list from the current data tile set before generating and logs the
        /// elapsed seconds.
        /// </summary>
        protected override async Task GenerateAsync(CancellationToken token)
        {
            System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
            DataTileBuildings = _mapData.GetDataTileSet().Buildings;
            await GenerateBuildingsAsync(token);
            stopwatch.Stop();
            Debug.Log($"Building generation took: {stopwatch.Elapsed.TotalSeconds}" );

            
        }

        private async Task GenerateBuildingsAsync(CancellationToken token)
        {
            // A fresh converter for each run, built from the config, position mapper and used-POI
            // provider.
            _osmObjectsConverter = new OsmTaggedGeometryToBuildingConverter(_config, _positionMapper,_usedPoiProvider);
            foreach (OsmBuilding osmBuilding in DataTileBuildings)
            {
                if (IsValid(osmBuilding, out BuildingData buildingData))
                {
                    Building building = CreateBuilding(osmBuilding, buildingData, token);
                    _buildings.Add(building);
                    // With duplicate OSM ids, the lookup keeps the first building, though every
                    // valid one stays in the list.
                    if (!_osmIdToBuilding.ContainsKey(building.Data.OsmId))
                    {
                        _osmIdToBuilding.Add(building.Data.OsmId, building);
                    }

                }
            }

            Progress = 0.5f;
            // The merge steps delete from the tree, so it is filled first.
            _tree.BulkLoad(_buildings);
            if (_config.Merge)
            {
                 // Merging runs in this order: outlines first, then relation members are grouped,
                 // then each group collapses into its outline with the rest deleted, and finally
                 // leftover parts and overlaps are removed.
                 await MergeBuildingsToOutlines(token);
                 ResolveRelations();
                _buildingsMerger.ResolveGroups(DeleteBuilding);
                 await RemoveInvalidBuildingAfterMerge(token);
            }
              // Balconies and amenity entrances run before AddBuildings, which walks the final
              // building list.
              if (_balconiesGenerator != null)
                 await _balconiesGenerator.GenerateBalconyAsync(this, token);
             _entrancesGenerator?.GenerateEntranceFromAmenity(this);

             await AddBuildings(token);
           
            Progress = 1;
        }

        /// <summary>
        /// Walks the list backwards so RemoveAt does not shift items not yet visited. A building
        /// that is not a multipolygon is dropped if it is a building part or not on the ground. Any
        /// remaining building that overlaps others is dropped with a warning. Runs synchronously
        /// and returns a completed task.
        /// </summary>
        private Task RemoveInvalidBuildingAfterMerge(CancellationToken token)
        {
            for (int i = _buildings.Count - 1; i >= 0; i--)
            {
                token.ThrowIfCancellationRequested();
                Building building = _buildings[i];
                if (building.IsMultiPolygon==false && building.Data.IsBuildingPart==true)
                {
                    _buildings.RemoveAt(i);
                    _tree.Delete(building);
                    continue;
                }
                if (building.IsMultiPolygon==false && building.Data.IsOnGround==false)
                {
                    _buildings.RemoveAt(i);
                    _tree.Delete(building);
                    continue;
                }
                if (IsOverlappingOtherBuildings(building, token))
                {
                    Debug.LogWarning($"Building with Osm ID {building.Data.OsmId} is removed, because it's overlapping other buildings" );
                    _buildings.RemoveAt(i);
                    _tree.Delete(building);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// For each building relation, the first member found among generated buildings becomes the
        /// group anchor, whatever its role; with none found the relation is skipped. Every found
        /// member is flagged as part of a relation, and those with role "outline" are also flagged
        /// as outlines. Each other found member is paired with the anchor in the merger. Example:
        /// members A (outline), B and C, all generated, give pairs (A,B) and (A,C), forming one
        /// group {A,B,C}.
        /// </summary>
        private void ResolveRelations()
        {
            foreach (OsmRelation relation in _mapData.GetDataTileSet().BuildingsRelations)
            {
                Building outline = null;
                foreach (OsmRelationMember relationMember in relation.Members)
                {
                    if (_osmIdToBuilding.TryGetValue(relationMember.OsmId, out Building building))
                    {
                        outline = building;
                        break;
                    }
                }

                if (outline == null)
                    continue;
                foreach (OsmRelationMember relationMember in relation.Members)
                {
                    if (_osmIdToBuilding.TryGetValue(relationMember.OsmId, out Building building))
                    {
                        building.IsPartOfRelation = true;
                        if (relationMember.Role == "outline")
                        {
                            building.IsRelationOutline = true;
                        }
                        if (outline==building) continue;
                        _buildingsMerger.Add(outline,building);
                    }
                }
            }

        }
     

        /// <summary>
        /// Callback for the merger: removes the building from both the list and the tree.
        /// </summary>
        private void DeleteBuilding(Building b)
        {
            _buildings.Remove(b);
            _tree.Delete(b);
        }
        /// <summary>
        /// True only when a "delete" tag exists and equals bool.TrueString, "True".
        /// </summary>
        private bool IsDeleted(OsmBuilding osmTaggedGeometryObject)
        {
            if (osmTaggedGeometryObject.Tags.ContainsKey("delete"))
            {
                return osmTaggedGeometryObject.Tags["delete"].Equals(bool.TrueString);
            }
            return false;
        }

        private Building CreateBuilding(OsmBuilding osmTaggedGeometryObject,BuildingData buildingData,
            CancellationToken token)
        {
            // The ID is assigned from the OSM object after construction, and cancellation is
            // checked once per building.
            Building building = CreateBuilding(osmTaggedGeometryObject, buildingData);
            building.ID = osmTaggedGeometryObject.ID;
            token.ThrowIfCancellationRequested();
            return building;
        }

        private Building CreateBuilding(OsmBuilding osmTaggedGeometryObject, BuildingData buildingData)
        {
         
            Building building;
            // A cached mesh for this OSM ID is deserialized and passed to the Building
            // constructor; otherwise the building is constructed without one.
            if (_cachedMeshes.TryGetValue(osmTaggedGeometryObject.ID, out byte[] meshArrayBytes))
            {
                MeshDraft meshDraft = new MeshDraft().Deserialize(meshArrayBytes);
                building =  new Building(buildingData, _config.BuildingsMaterial,meshDraft);
            }
            else
            {
                building =  new Building(buildingData, _config.BuildingsMaterial);
               
            }
            building.GameObjectParent = _buildingsParent;
            return building;
        }

        private async Task MergeBuildingsToOutlines(CancellationToken token)
        {
            // Awaits each building in list order, one at a time.
            foreach (Building building in _buildings)
            {
                await MergeWithOutline(building, token);
            }
        }

        /// <summary>
        /// Picks the intersecting building, other than the building itself, with the largest
        /// foundation overlap, and returns null when no overlap is above zero. Ties keep the first.
        /// Example: overlaps of 5, 12 and 12 return the second.
        /// </summary>
        private Building GetBestParent(IEnumerable<Building> intersections, Building building,CancellationToken token)
        {
            float maxArea = 0;
            Building maxAreaBuilding = null;
            foreach (Building intersection in intersections)
            {
                if (intersection!=building)
                {
                token.ThrowIfCancellationRequested();
                float intersectionSize =
                    intersection.Data.UnitySpacePosition.FoundationPolygon.IntersectionSize(building
                        .Data.UnitySpacePosition.FoundationPolygon);
                if (intersectionSize>maxArea)
                {
                    maxAreaBuilding = intersection;
                    maxArea = intersectionSize;
                }
                    
                    
                    
                }
            }

            return maxAreaBuilding;
        }

        private async Task AddBuildings(CancellationToken token)
        {
            foreach (Building building in _buildings)
            {
                MeshDraft meshDraft =   await building.GetMeshDraft(token);
                // Only the first mesh seen for each Data.Id is cached.
                if (!_cachedMeshes.ContainsKey(building.Data.Id))
                {
                    _cachedMeshes.Add(building.Data.Id, meshDraft.Serialize());
                }
                // The draw runs later in Update, so it gets its own copy of the mesh draft instead
                // of the one the building holds.
                MeshDraft copy = new MeshDraft();
                copy.Copy(meshDraft);
                MainThreadDispatcher.ExecuteInUpdate(() => AddBuildingMeshToBuffer(copy));
                _poisDataGenerator.AddPoiToBuilding(building);
                _bannersGenerator?.AddBanners(building.Data, building.PointsOfInterest);

                if (HightestBuilding < building.Height)
                {
                    HightestBuilding = building.Height;
                }

                _entrancesGenerator?.GenerateEntrances(building);
                // Roof elements are generated only when the config enables them and the generator
                // was injected.
                if (_config.GenerateRoofElements)
                {
                    _roofElementsGenerator?.GenerateRoofElements(building);
                }
                // Registered last, with isTrigger set.
                AddMapObject(building,isTrigger:true);
            }
        }

  
        /// <summary>
        /// Runs on the main thread through the dispatcher, since Unity meshes are created there. It
        /// draws at the origin with identity rotation and unit scale, so vertex positions are used
        /// as they are, and it passes no material.
        /// </summary>
        private void AddBuildingMeshToBuffer(MeshDraft meshDraft)
        {
            Mesh mesh = meshDraft.ToMesh(calculateNormals:true);
            mesh.name       = "Building Mesh Copy";
            BuildingCommandBuffer.DrawMesh(mesh, Vector3.zero, Quaternion.identity, Vector3.one,null);
        }
        public RTree<Building> GetBuildingsTree()
        {
            return _tree;
        }

        /// <summary>
        /// After generation, this counts the buildings left once merging and pruning are done.
        /// </summary>
        public int GetBuildingCount()
        {
            return _buildings.Count;
        }
    }
}
