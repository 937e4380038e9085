using System.Threading.Tasks;
using MapOperator.Runtime.Collision;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.MapEditor;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;

namespace MapOperator.Runtime.Generators
{
    public abstract class MapObjectsGenerator : Generator
    {
        [GeneratorInject(false)]
        private readonly WorldObjects _worldObjects;
        [GeneratorInject(true)] private readonly MapDataEditor _mapDataEditor;
        protected abstract override Task GenerateAsync(System.Threading.CancellationToken token);
        protected abstract MapObjectsGeneratorConfig GetConfig();

        /// <summary>
        /// Every object gets the config's creation callback and layer before it is registered in
        /// the world objects.
        /// </summary>
        protected void AddMapObject(MapObject mapObject)
        {
            mapObject.OnCreate += GetConfig().OnCreated.Invoke;
            mapObject.OnCreate += gameObject => ProvideMapObjectData(mapObject, gameObject);
            mapObject.SetGameObjectLayer(GetConfig().objectLayer);
            _worldObjects.Add(mapObject);
        }

        /// <summary>
        /// Returns whether the world objects accepted the object; isTrigger is passed through to that
        /// check.
        /// </summary>
        protected bool AddMapObject(CollidingMapObject collidingMapObject, bool isTrigger = false)
        {
            collidingMapObject.OnCreate += GetConfig().OnCreated.Invoke;
            collidingMapObject.OnCreate += gameObject => ProvideMapObjectData(collidingMapObject, gameObject);
            collidingMapObject.SetGameObjectLayer(GetConfig().objectLayer);
            return _worldObjects.Add(collidingMapObject, isTrigger);
        }

        /// <summary>
        /// While the map data is edited, a created object carries the OSM object it was made from, for the editor.
        /// </summary>
        private async void ProvideMapObjectData(MapObject mapObject, UnityEngine.GameObject gameObject)
        {
            // Objects are created on the main thread while generators run, and a generator may give an object its
            // id after queueing it, so the lookup waits for this generator's end.
            while (_mapDataEditor != null && !IsDone && gameObject != null) await Task.Yield();
            if (_mapDataEditor != null && gameObject != null && _mapDataEditor.TryGet(mapObject.ID, out Data.Dto.OsmObject osmObject))
                gameObject.AddComponent<MapObjectDataProvider>().Data = new MapObjectData { OsmObject = osmObject, MapObject = mapObject };
        }
        
    }
}
