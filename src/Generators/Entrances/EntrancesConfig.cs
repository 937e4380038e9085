using System.Collections.Generic;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Entrances
{
    /// <summary>
    /// Settings of the entrances generator: the door drafts (picked by weight), which OSM points
    /// mark an entrance, and which buildings get one of their own.
    /// </summary>
    [CreateAssetMenu(fileName = "EntrancesConfig", menuName = "MapOperator/Entrance/Config")]
    public class EntrancesConfig : MapObjectsGeneratorConfig
    {
        [SerializeField] private List<EntranceDraft> drafts = new List<EntranceDraft>();

        /// <summary>
        /// Tag keys of the OSM points ("entrance", "shop", "amenity"...) that put an entrance on the
        /// wall of the building they lie on or next to.
        /// </summary>
        [SerializeField] private List<string> amenityKeys = new List<string> { "entrance" };

        /// <summary>
        /// Farthest such a point may be from the building's wall.
        /// </summary>
        [SerializeField] private Meter amenityMaxDistance = new Meter(5);

        /// <summary>
        /// A building on the ground with this surface or more and no entrance from the data gets one
        /// on the wall nearest to the road.
        /// </summary>
        [SerializeField] private Meter minBuildingSurface = new Meter(30);

        /// <summary>
        /// Least distance between two entrances of a building.
        /// </summary>
        [SerializeField] private Meter minDistanceBetween = new Meter(3);

        public List<EntranceDraft> Drafts => drafts;

        public List<string> AmenityKeys => amenityKeys;

        public Meter AmenityMaxDistance => amenityMaxDistance;

        public Meter MinBuildingSurface => minBuildingSurface;

        public Meter MinDistanceBetween => minDistanceBetween;

        public override IEnumerable<GameObject> GetGameObjects()
        {
            foreach (EntranceDraft draft in drafts)
            {
                if (draft != null && draft.Prefab != null)
                {
                    yield return draft.Prefab;
                }
            }
        }
    }
}
