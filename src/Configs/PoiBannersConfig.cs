/*
 * Holds settings for text banners on points of interest. There are separate TextMeshPro prefabs
 * for walls and roofs, plus a wall length threshold for choosing the on-wall variant. It also sets
 * font size, spacing in meters, a maximum altitude, and a vertical position normalized to the 0 to
 * 1 range, defaulting to 1.
 */
using TMPro;
using UnityEngine;
using MapOperator.Runtime.Utils.Metrics;

namespace MapOperator.Runtime.Configs
{
    public class PoiBannersConfig : MapObjectsGeneratorConfig
    {
        [SerializeField] private TextMeshPro _onWallPrefab;
        public TextMeshPro OnWallPrefab => _onWallPrefab;
        
        [SerializeField] private TextMeshPro _onRoofPrefab;
        public TextMeshPro OnRoofPrefab => _onRoofPrefab;
        
        [SerializeField] private float _wallLengthThresholdForOnWall;
        public float WallLengthThresholdForOnWall => _wallLengthThresholdForOnWall;
        
        [SerializeField] private float _fontSize;
        public float FontSize => _fontSize;
        
        [SerializeField] private Meter _spacing;
        public Meter Spacing => _spacing;
        
        [SerializeField, Tooltip("Max vertical position from the ground. If set to lest than zero, building height will be used")]
        private float _altitude;
        public float Altitude => _altitude;
        
        [SerializeField, Range(0, 1)]
        private float _normalizedVerticalPosition = 1;
        public float NormalizedVerticalPosition => _normalizedVerticalPosition;
    }
}
