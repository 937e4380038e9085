using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Lands;
using MapOperator.Runtime.Data.ConvertedData;
using RBush;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// A land-use area (park, water, forest...). Its spawner makes the GameObject, normally
    /// carrying the area's mesh; the footprint is the bounds of the area's polygon.
    /// </summary>
    public class Land : MapObject, ISpatialData
    {
        private readonly LandSpawner _spawner;

        public Land(LandData data, LandSpawner spawner)
        {
            Data = data;
            _spawner = spawner;
        }

        public LandData Data { get; }

        public Rect Envelope => Data.Envelope;

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            GameObject = _spawner.Spawn(Data);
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
