/*
 * Describes one kind of roof decoration as an editor asset: its prefab, mesh and material, a
 * priority, an exclusivity type, the building surface range it needs, the roof types and rotation
 * modes it allows, and the strategies that can place it. When the asset is edited, OnValidate
 * copies the prefab's world scale, shared mesh, mesh bounds and (if none is set) material into
 * hidden fields. GetSize turns those cached bounds and that scale, plus an offset, into a square
 * footprint in world units. GetGenerationStrategy draws one configured strategy at random and
 * builds the matching placer for a grid and a building.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Generators.RoofElements.GenerateStrategics;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.MeshConstructors.Buildings.Roofs;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using Random = Unity.Mathematics.Random;
using UnityEngine;

namespace MapOperator.Runtime.Generators.RoofElements
{
    [CreateAssetMenu(fileName = "Roof Elements", menuName = "MapOperator/RoofElements/Draft")]
    public class RoofElementDraft : ScriptableObject
    {
        /// <summary>
        /// Unity serializes enum fields by their integer value, so reordering these members changes
        /// which strategy existing assets select.
        /// </summary>
        private enum Strategy
        {
            LongestWall,
            RandomOnLongestWall,
            Random,
            InRow,
            InColumn,
            Chess,
        }
        
        [SerializeField] private GameObject prefab;
        [SerializeField] private Material material;
        /// <summary>
        /// Not set by hand; OnValidate fills it from the prefab's MeshFilter.
        /// </summary>
        [SerializeField,HideInInspector] private Mesh mesh;
        [SerializeField] private int priority;

        /// <summary>
        /// The generator keeps at most one draft per type string for each building, taking
        /// whichever comes first in its shuffled order.
        /// </summary>
        [SerializeField, Tooltip("Two elements with same type, will not appear on one roof")]
        private string type;
        /// <summary>
        /// Compared inclusively against the building's surface together with maxSurfaceToAppear.
        /// </summary>
        [SerializeField] private Meter minSurfaceToAppear;

        /// <summary>
        /// Added to the scaled mesh size in GetSize, so it widens the footprint each element
        /// reserves.
        /// </summary>
        [SerializeField] private Meter3 offset = Meter3.one * (Meter)3;

        [SerializeField] private Meter maxSurfaceToAppear = new Meter(100000);

        [SerializeField] private RotationMode[] rotationModes = new RotationMode[1];

        /// <summary>
        /// A building only uses this draft if its roof type is in this array.
        /// </summary>
        [SerializeField] private RoofType[] roofTypes =new[]{RoofType.Flat, RoofType.None};

        /// <summary>
        /// Holds one element by default, which is the first enum value, LongestWall.
        /// </summary>
        [SerializeField] private Strategy[] strategies = new Strategy[1];
        
        /// <summary>
        /// Local-space mesh bounds; the prefab scale is applied later in GetSize.
        /// </summary>
        [SerializeField, HideInInspector] private Bounds bounds;
        [SerializeField, HideInInspector] private Vector3 scale;


        public GameObject Prefab => prefab;
        public Mesh Mesh => mesh;
        public Material Material => material;
        public int Priority => priority;
        public string Type => type;

        public Meter MinSurfaceToAppear => minSurfaceToAppear;
        public Meter MaxSurfaceToAppear => maxSurfaceToAppear;

        public RotationMode[] RotationModes => rotationModes;

        public RoofType[] RoofTypes => roofTypes;

        /// <summary>
        /// Scales the mesh bounds by the prefab scale converted from meters to world units and adds
        /// the offset, then copies the larger of x and z into the other. For example, a size of
        /// (2,1,4) becomes (4,1,4); on a tie the else branch copies z, which changes nothing.
        /// </summary>
        public Vector3 GetSize(MetricUnits metricUnits)
        {
            var roofSize = Vector3.Scale(bounds.size, metricUnits.MeterToWorldUnits(GetScale())) +
                           offset.AsWorldUnits(metricUnits);

            if (roofSize.x > roofSize.z)
            {
                roofSize.z = roofSize.x;
            }
            else
            {
                roofSize.x = roofSize.z;
            }

            return roofSize;
        }

        /// <summary>
        /// Reinterprets the cached lossyScale vector as meters, with no conversion.
        /// </summary>
        public Meter3 GetScale()
        {
            return (Meter3)scale; 
        }

        private void OnValidate()
        {
            // Without a prefab, every cached value keeps its previous content.
            if (Prefab == null)
            {
                return;
            }

            scale = prefab.transform.lossyScale;
            
            
            if (Prefab.TryGetComponent(out MeshFilter meshFilter))
            {
                mesh = meshFilter.sharedMesh;
                GetSizeFromMesh();
            }
            else
            {
                // The prefab is cleared, but scale has already been overwritten from it by this
                // point.
                Debug.LogError("Provided prefab, don't have MeshFilter component");
                prefab = null;
                return;
            }

            // Only fills an empty material, so one assigned by hand is kept.
            if (material == null && Prefab.TryGetComponent(out MeshRenderer meshRenderer))
            {
                material = meshRenderer.sharedMaterial;
            }
        }


        /// <summary>
        /// Each call advances the caller's random state through the ref parameter. All six
        /// strategies receive the same arguments, and an enum value not listed here throws.
        /// </summary>
        public RoofElementsGenerateStrategy GetGenerationStrategy(Transform parent,
            RoofElementsGrid roofElementsGrid,
            MetricUnits metricUnits,
            Building building, ref Random random, List<Bounds> occupiedSpaces)
        {
            switch (strategies.GetRandom(ref random))
            {
                case Strategy.LongestWall:
                    return new LongestWallGenerateStrategy(parent, metricUnits, roofElementsGrid, building, occupiedSpaces);
                case Strategy.RandomOnLongestWall:
                    return
                        new RandomOnLongestWallGenerateStrategy(parent, metricUnits, roofElementsGrid, building,
                            occupiedSpaces);
                case Strategy.Random:
                    return new RandomGenerateStrategy(parent, metricUnits, roofElementsGrid, building, occupiedSpaces);

                case Strategy.InRow:
                    return new InRowGenerateStrategy(parent, metricUnits, roofElementsGrid, building, occupiedSpaces);

                case Strategy.InColumn:
                    return new InColumnGenerateStrategy(parent, metricUnits, roofElementsGrid, building, occupiedSpaces);

                case Strategy.Chess:
                    return new ChessStrategy(parent, metricUnits, roofElementsGrid, building, occupiedSpaces);

                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private void GetSizeFromMesh()
        {
            bounds = mesh.bounds;
        }
    }
}
