/*
 * Holds map objects waiting to be created. Each frame while Run is set, it starts creation for a
 * limited number of them, raising the limit while the frame rate stays above 15 and lowering it
 * otherwise. Objects move from MapObjects through ObjectCreating into CreatedObjects, in
 * concurrent collections so other threads can add and read them. Inject must run before colliding
 * objects are added, since it builds the collision grid that admits or rejects them.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Utils.Async;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Collision
{
	[UsedImplicitly]
	public class WorldObjects : MonoBehaviour
	{
		private Rect _mapBound;

		public CollisionGrid CollisionGrid;


		public readonly ConcurrentQueue<MapObject> MapObjects = new();

		public readonly ConcurrentQueue<MapObject> CreatedObjects = new();

		public readonly ConcurrentBag<MapObject> ObjectCreating = new();

		public bool Run;

		private int _maxInstantiatePerFrame = 5;

		[GeneratorInject(false)]
		public void Inject(TileGrid tileGrid, IPositionMapper positionMapper, IMapBoundProvider mapBoundProvider,
			MapConfig mapConfig)
		{
			_mapBound = mapBoundProvider.GetBound();


			var zeroTileSize = positionMapper.GetUnityTileSize(tileGrid.ZeroTile.GetTsmCoordinate());

			// 512 cells per tile on each axis: a 4 by 3 tile grid gives 2048 by 1536 cells.
			var width = tileGrid.Width * 512;
			var height = tileGrid.Height * 512;
			CollisionGrid = new CollisionGrid(width, height, zeroTileSize * tileGrid.Width);

			// When generation must finish first, nothing is instantiated until Run is set
			// elsewhere.
			Run = !mapConfig.InstantiateAfterGeneration;
		}

		private void Update()
		{
			if (!Run)
			{
				return;
			}

			// At 10 fps, 1 / 0.1 is 10, so the budget drops by 5 per frame down to 5; above 15 fps
			// it rises by 5 each frame.
			if (((int)(1 / Time.unscaledDeltaTime)) > 15)
			{
				_maxInstantiatePerFrame += 5;
			}
			else if (_maxInstantiatePerFrame > 5)
			{
				_maxInstantiatePerFrame -= 5;
			}


			var toInstantiate = _maxInstantiatePerFrame;

			while (toInstantiate > 0 && MapObjects.TryDequeue(out var mapObject))
			{
				ObjectCreating.Add(mapObject);
				// Creation starts without being awaited, so several objects can be in progress at
				// once.
				CreateTask(mapObject).WrapErrors();

				toInstantiate--;
			}
		}

		public async Task CreateTask(MapObject obj)
		{
			await obj.Create(CancellationToken.None);
			CreatedObjects.Enqueue(obj);

			// ObjectCreating acts as a count of creations in flight: each start adds one item and
			// each finish takes one out.
			ObjectCreating.TryTake(out obj);
		}

		public void Add(MapObject mapObject)
		{
			MapObjects.Enqueue(mapObject);
		}

		/// <summary>
		/// Queues the object unless its footprint touches a blocked cell of the collision grid, and
		/// then blocks the footprint. A trigger is queued without the check and blocks nothing
		/// (buildings reach the grid through their rendered shape). Returns whether it was queued.
		/// </summary>
		public bool Add(CollidingMapObject mapObject, bool isTrigger)
		{
			if (!isTrigger)
			{
				// Checking and blocking under one lock stops two objects added from different
				// threads from both claiming the same free cells.
				lock (CollisionGrid)
				{
					if (CollisionGrid.IsColliding(mapObject.AABB))
					{
						return false;
					}

					CollisionGrid.Block(mapObject.AABB);
				}
			}

			Add(mapObject);
			return true;
		}
	}
}
