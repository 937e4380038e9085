/*
 * Holds the roof parameters for one building, built from the shared roofs settings. Lengths given
 * in meters are converted to world units through the position mapper, so roof builders work in
 * scene units.
 */
using MapOperator.Runtime.Configs.Building;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Buildings.Roofs
{
    public class RoofConfig
    {
        public RoofType RoofType;
        public float BuildingHeight;
        public Color Color;
        public float EdgeWidth;
        public float Pitch;
        public float ExtendWidth;
        public readonly float MaxSimplification;
        public readonly int MaxSimplificationSets;
        public readonly float SimplificationWithoutSupport;
        public float ExtendWidthSurface;
        public float TentHeight;
        public float LedgeHeight;
        public float LedgeWidth;

        public RoofConfig(RoofType roofType, float buildingHeight, RoofsConfig roofsConfig, IPositionMapper posMapper)
        {
            RoofType = roofType;
            BuildingHeight = buildingHeight;
            // Pitch is copied without conversion.
            Pitch = roofsConfig.Pitch;
            ExtendWidth = posMapper.MetricUnits.MeterToWorldUnits(roofsConfig.ExtendWidth);
            EdgeWidth = posMapper.MetricUnits.MeterToWorldUnits(roofsConfig.EdgeWidth);
            TentHeight = posMapper.MetricUnits.MeterToWorldUnits(roofsConfig.TentHeight);
            LedgeHeight = posMapper.MetricUnits.MeterToWorldUnits(roofsConfig.LedgeHeight);
            LedgeWidth = posMapper.MetricUnits.MeterToWorldUnits(roofsConfig.LedgeWidth);
            // The surface extension is fixed at 800 meters rather than read from the settings.
            ExtendWidthSurface = posMapper.MetricUnits.MeterToWorldUnits((Meter)800f);
            MaxSimplification = roofsConfig.MaxRoofSimplification.AsWorldUnits(posMapper);
            // The absolute value means a negative step count in the settings yields the same
            // positive number.
            MaxSimplificationSets = Mathf.Abs(roofsConfig.MaxSimplificationSteps);
            SimplificationWithoutSupport = roofsConfig.SimplificationWithoutSupport.AsWorldUnits(posMapper);
            // The colour starts white for every roof.
            Color = Color.white;
        }
    }
}
