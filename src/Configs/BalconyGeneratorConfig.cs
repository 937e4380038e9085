using System.Collections.Generic;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Drafts.Balconies;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    /// <summary>
    /// Settings of the balconies put in columns on building walls: which buildings get them, how
    /// columns and rows are spaced, and the scaffolding some buildings get instead.
    /// </summary>
    [CreateAssetMenu(fileName = "BalconyGeneratorConfig", menuName = "MapOperator/Balcony/Config")]
    public class BalconyGeneratorConfig : MapObjectsGeneratorConfig
    {
        [SerializeField] private BalconiesSet balconiesSet;

        /// <summary>
        /// Buildings with this surface or less get nothing.
        /// </summary>
        [SerializeField] private Meter buildingMinSurface = new Meter(100);

        /// <summary>
        /// Only buildings strictly between these heights get balconies.
        /// </summary>
        [SerializeField] private Meter minHeight = new Meter(8);

        [SerializeField] private Meter maxHeight = new Meter(60);

        [SerializeField, Range(0, 1)] private float buildingWithScaffoldingsProbability = 0.05f;

        /// <summary>
        /// Chance that a balcony column is left empty (its width still counts).
        /// </summary>
        [SerializeField, Range(0, 1)] private float emptyColumnProbability = 0.3f;

        /// <summary>
        /// Rows go up to this share of the building's height.
        /// </summary>
        [SerializeField, Range(0, 1)] private float maxHeightAsWallFraction = 0.8f;

        /// <summary>
        /// Gap before and between the columns along a wall.
        /// </summary>
        [SerializeField] private Meter columnsDistance = new Meter(2);

        /// <summary>
        /// Height of one row (storey).
        /// </summary>
        [SerializeField] private Meter rowsDistance = new Meter(3);

        /// <summary>
        /// A wall this close to another building's wall gets nothing.
        /// </summary>
        [SerializeField] private Meter minDistance2OtherWall = new Meter(3);

        [SerializeField] private BalconyDraft scaffoldingDraft;

        /// <summary>
        /// On: balconies are drawn by GPU instancing (MeshesDrawersData); off: GameObjects.
        /// </summary>
        [SerializeField] private bool useGpuInstantiating;

        public BalconiesSet BalconiesSet => balconiesSet;

        public Meter BuildingMinSurface => buildingMinSurface;

        public Meter MinHeight => minHeight;

        public Meter MaxHeight => maxHeight;

        public float BuildingWithScaffoldingsProbability => buildingWithScaffoldingsProbability;

        public float EmptyColumnProbability => emptyColumnProbability;

        public float MaxHeightAsWallFraction => maxHeightAsWallFraction;

        public Meter ColumnsDistance => columnsDistance;

        public Meter RowsDistance => rowsDistance;

        public Meter MinDistance2OtherWall => minDistance2OtherWall;

        public BalconyDraft ScaffoldingDraft => scaffoldingDraft;

        public bool UseGpuInstantiating => useGpuInstantiating;

        public override IEnumerable<GameObject> GetGameObjects()
        {
            if (balconiesSet != null && balconiesSet.Balconies != null)
            {
                foreach (BalconyDraft balcony in balconiesSet.Balconies)
                {
                    if (balcony?.Prefab != null)
                    {
                        yield return balcony.Prefab;
                    }
                }
            }

            if (scaffoldingDraft?.Prefab != null)
            {
                yield return scaffoldingDraft.Prefab;
            }
        }

        /// <summary>
        /// The scaffolding draft is held inline, so its mesh and bounds are taken here.
        /// </summary>
        private void OnValidate()
        {
            scaffoldingDraft?.OnValidate();
        }
    }
}
