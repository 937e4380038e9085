/*
 * Chooses and constructs the roof shape for a building from its roof config and foundation
 * polygon. Hipped reuses Gable with its flag set, and an unknown type throws.
 */
using System;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.ConvertedData.Interfaces;
using static MapOperator.Runtime.Data.DTOExtensions;

namespace MapOperator.Runtime.MeshConstructors.Buildings.Roofs
{
    public static class RoofsFactory
    {
        public static Roof GetRoof(BuildingData buildingData)
        {
            var footprint = buildingData.UnitySpacePosition.FoundationPolygon;

            var roofConfig = buildingData.RoofConfig;
            var rand = buildingData.GetRandom();
            
            switch (roofConfig.RoofType)
            {
                // With no roof type, a footprint whose surface lies from 60 to 200 inclusive gets
                // a gable when the building's random source returns true. The type is then written
                // back as Gabled, so later reads of the config see the chosen shape; the flat
                // fallback leaves it None.
                case RoofType.None:
                    if(footprint.Surface >= 60 && footprint.Surface <= 200 && rand.NextBool())
                    {
                        buildingData.RoofConfig.RoofType = RoofType.Gabled;
                        return new Gable(footprint, roofConfig, false);
                    }
                    return new Flat(footprint, roofConfig);
                case RoofType.Flat:
                    return new Flat(footprint,roofConfig);
                case RoofType.Pyramid:
                    return new Pyramidal(footprint, roofConfig);
                case RoofType.Gabled:
                    return new Gable(footprint, roofConfig, false);
                case RoofType.Dome:
                    return new Dome(footprint, roofConfig);
                case RoofType.Tent:
                    return new TentRoof(footprint, roofConfig);
                case RoofType.Hipped:
                    return new Gable(footprint, roofConfig, true);
                case RoofType.Onion:
                    return new Onion(footprint, roofConfig);
                default:
                    throw new ArgumentOutOfRangeException(nameof(RoofType), roofConfig.RoofType, null);
            }
        }
    }
}
