using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.MeshConstructors.Buildings;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// A building of the map: its footprint (with the further outer rings of a multipolygon as
    /// sub-buildings), walls and roof, and the parts merged into it (building:part pieces or the
    /// members of a building relation). The mesh draft is in world coordinates; the GameObject stands
    /// at the footprint's anchor (UnitySpacePosition.GameObjectPosition) with the mesh shifted by it.
    /// Entrances, balconies and roof elements are separate map objects that the building lists.
    /// </summary>
    public class Building : CollidingMapObject
    {
        /// <summary>
        /// Parts covering at least this share of the outline's footprint replace the outline's own
        /// walls and roof, as the parts describe the building.
        /// </summary>
        private const float PartsCoverOutlineShare = 0.9f;

        private readonly Material _material;
        private MeshDraft _meshDraft;

        public Building(BuildingData data, Material material)
        {
            Data = data;
            _material = material;
            PointsOfInterest = new List<PoiData>(data.PoiData);
            SetAabb(GetFootprintBounds(data));
        }

        /// <summary>
        /// A building whose mesh is already known (read from the result cache).
        /// </summary>
        public Building(BuildingData data, Material material, MeshDraft meshDraft) : this(data, material)
        {
            _meshDraft = meshDraft;
        }

        public BuildingData Data { get; }

        /// <summary>
        /// Height of the top of the walls above the ground, the highest of the building and its parts.
        /// </summary>
        public float Height
        {
            get
            {
                float height = Data.MinHeight + Data.Height;
                foreach (Building part in BuildingsParts)
                {
                    height = Mathf.Max(height, part.Height);
                }

                return height;
            }
        }

        public List<Entrance> Entrances { get; } = new List<Entrance>();

        public List<Balcony> Balconies { get; } = new List<Balcony>();

        public List<RoofElement> RoofElements { get; } = new List<RoofElement>();

        public List<Building> BuildingsParts { get; } = new List<Building>();

        /// <summary>
        /// The building's own points of interest (from its tags) and those attached to it later.
        /// </summary>
        public List<PoiData> PointsOfInterest { get; }

        /// <summary>
        /// Group of buildings to be merged into one (BuildingsMerger); 0 means none.
        /// </summary>
        public int MergeIndex { get; set; }

        /// <summary>
        /// Made of several pieces: outer rings beyond the first, or merged parts.
        /// </summary>
        public bool IsMultiPolygon => Data.SubBuildings is { Length: > 0 } || BuildingsParts.Count > 0;

        public bool IsPartOfRelation { get; set; }

        public bool IsRelationOutline { get; set; }

        public void AddBuildingPart(Building part)
        {
            if (part == this || BuildingsParts.Contains(part))
            {
                return;
            }

            BuildingsParts.Add(part);
            foreach (PoiData poi in part.PointsOfInterest)
            {
                if (!PointsOfInterest.Contains(poi))
                {
                    PointsOfInterest.Add(poi);
                }
            }
        }

        /// <summary>
        /// The mesh, built on the first call (walls, roof and floor of every piece and part) and
        /// kept; later calls return the same draft.
        /// </summary>
        public async Task<MeshDraft> GetMeshDraft(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (_meshDraft != null)
            {
                return _meshDraft;
            }

            var draft = new MeshDraft();
            if (!PartsCoverOutline())
            {
                draft.Add(await new BuildingMeshConstructor(Data).ConstructAsync(token));
                if (Data.SubBuildings != null)
                {
                    foreach (BuildingData subBuilding in Data.SubBuildings)
                    {
                        draft.Add(await new BuildingMeshConstructor(subBuilding).ConstructAsync(token));
                    }
                }
            }

            foreach (Building part in BuildingsParts)
            {
                draft.Add(await part.GetMeshDraft(token));
            }

            _meshDraft = draft;
            return _meshDraft;
        }

        /// <summary>
        /// The mesh if it has been built, else null.
        /// </summary>
        public MeshDraft GetMeshDraftUnsafe()
        {
            return _meshDraft;
        }

        protected override async Task CreateObject(CancellationToken cancellationToken)
        {
            MeshDraft draft = await GetMeshDraft(cancellationToken);
            Vector3 position = Data.UnitySpacePosition.GameObjectPosition;

            var localDraft = new MeshDraft();
            localDraft.Copy(draft);
            localDraft.Move(-position);
            UnityEngine.Mesh mesh = localDraft.ToMesh(calculateNormals: true);
            mesh.name = $"Building {Data.OsmId}";

            GameObject = new GameObject($"Building {Data.OsmId}", typeof(MeshFilter), typeof(MeshRenderer),
                typeof(MeshCollider));
            GameObject.transform.position = position;
            GameObject.GetComponent<MeshFilter>().sharedMesh = mesh;
            GameObject.GetComponent<MeshCollider>().sharedMesh = mesh;
            var meshRenderer = GameObject.GetComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = _material;
            // A colour from the tags gets the building its own material instance.
            if (Data.Color != Color.white && Data.Color != default)
            {
                meshRenderer.material.color = Data.Color;
            }
        }

        protected override void DestroyObject()
        {
            if (GameObject != null)
            {
                Object.Destroy(GameObject);
            }
        }

        private bool PartsCoverOutline()
        {
            if (BuildingsParts.Count == 0 || Data.IsBuildingPart)
            {
                return false;
            }

            var outline = Data.UnitySpacePosition.FoundationPolygon;
            float covered = 0f;
            foreach (Building part in BuildingsParts)
            {
                covered += outline.IntersectionSize(part.Data.UnitySpacePosition.FoundationPolygon);
            }

            return covered >= outline.SurfaceWithoutHoles * PartsCoverOutlineShare;
        }

        private static Rect GetFootprintBounds(BuildingData data)
        {
            Rect bounds = data.UnitySpacePosition.FoundationPolygon.AABB;
            if (data.SubBuildings == null)
            {
                return bounds;
            }

            foreach (BuildingData subBuilding in data.SubBuildings)
            {
                Rect other = subBuilding.UnitySpacePosition.FoundationPolygon.AABB;
                bounds = Rect.MinMaxRect(Mathf.Min(bounds.xMin, other.xMin), Mathf.Min(bounds.yMin, other.yMin),
                    Mathf.Max(bounds.xMax, other.xMax), Mathf.Max(bounds.yMax, other.yMax));
            }

            return bounds;
        }
    }
}
