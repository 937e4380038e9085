/*
 * Holds track settings: an altitude on the y axis, a width defaulting to 1 meter, and separate
 * tram and train materials.
 */
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class TracksGeneratorConfig : MapObjectsGeneratorConfig
    {
        public float yAltitude;
        public Meter width = 1;
        public Material TracksTramMaterial;
        public Material TracksTrainMaterial;
    }
}
