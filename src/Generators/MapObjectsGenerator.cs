using System.Threading.Tasks;
using MapOperator.Runtime.Collision;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;

namespace MapOperator.Runtime.Generators
{
    public abstract class MapObjectsGenerator : Generator
    {
        [GeneratorInject(false)]
        private readonly WorldObjects _worldObjects;
        protected abstract override Task GenerateAsync(System.Threading.CancellationToken token);
        protected abstract MapObjectsGeneratorConfig GetConfig();

        /// <summary>
        /// Every object gets the config's creation callback and layer before it is registered in
        /// the world objects.
        /// </summary>
        protected void AddMapObject(MapObject mapObject)
        {
            mapObject.OnCreate += GetConfig().OnCreated.Invoke;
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
            collidingMapObject.SetGameObjectLayer(GetConfig().objectLayer);
            return _worldObjects.Add(collidingMapObject, isTrigger);
        }
        
    }
}
