using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Drafts;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// A building entrance: a draft's prefab standing on a wall at Position, facing out, with the
    /// point of the nearest road it leads to (driveways run from one to the other).
    /// </summary>
    public class Entrance : MapObject
    {
        private readonly Vector3 _nearestRoadPoint;

        public Entrance(EntranceDraft draft, Vector3 position, Quaternion rotation, Vector3 nearestRoadPoint)
            : this(draft, position, rotation, Vector3.one, nearestRoadPoint)
        {
        }

        public Entrance(EntranceDraft draft, Vector3 position, Quaternion rotation, Vector3 scale,
            Vector3 nearestRoadPoint)
        {
            Draft = draft;
            Position = position;
            Rotation = rotation;
            Scale = scale;
            _nearestRoadPoint = nearestRoadPoint;
        }

        public EntranceDraft Draft { get; }

        public Vector3 Position { get; private set; }

        public Quaternion Rotation { get; }

        /// <summary>
        /// Local scale of the prefab, which sizes the door to the draft's height.
        /// </summary>
        public Vector3 Scale { get; }

        public Vector3 GetNearestRoadPoint()
        {
            return _nearestRoadPoint;
        }

        /// <summary>
        /// Moves the entrance (and its GameObject once made); the road point stays where it is.
        /// </summary>
        public override void Translate(Vector3 offset)
        {
            Position += offset;
            base.Translate(offset);
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            if (Draft != null && Draft.Prefab != null)
            {
                GameObject = Object.Instantiate(Draft.Prefab, Position, Rotation);
                GameObject.transform.localScale = Scale;
            }
            else
            {
                GameObject = new GameObject("Entrance");
                GameObject.transform.position = Position;
                GameObject.transform.rotation = Rotation;
            }

            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            if (GameObject != null)
            {
                Object.Destroy(GameObject);
            }
        }
    }
}
