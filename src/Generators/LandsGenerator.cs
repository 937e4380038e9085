/*
 * Turns each land from the lands data generator into a Land map object, indexes it in an R-tree
 * and registers it with the world objects. Each land gets the spawner the lands config chooses for
 * it, or a default spawner created once at construction. The R-tree is the result and also answers
 * area queries through GetLandsAt.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Lands;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using RBush;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    public class LandsGenerator : MapObjectsGenerator, IHasResult<RTree<Land>>
    {
        private readonly Transform _parent;
        [GeneratorInject(false)] public  LandsDataGenerator LandsDataGenerator { get; private set; }
        private readonly RTree<Land> _landsTree = new RTree<Land>();
        private readonly DefaultLandSpawner _defaultSpawner;
        
        public LandsGenerator(MapObjectsHolder mapObjectsHolder)
        {
            _parent = mapObjectsHolder.GetParent<Land>();
            _defaultSpawner = ScriptableObject.CreateInstance<DefaultLandSpawner>();
        }
        
        
        /// <summary>
        /// Uses the injected data generator's config, so that generator must be injected before any
        /// object is added.
        /// </summary>
        protected override MapObjectsGeneratorConfig GetConfig() { return LandsDataGenerator.MapObjectsGeneratorConfig; }


        protected override async Task GenerateAsync(CancellationToken token)
        {
            await GenerateLandMesh();
        }
        
        private async Task GenerateLandMesh()
        {
            List<LandData> lands = LandsDataGenerator.GetLands();
            int count = LandsDataGenerator.LandsCount;
            float currentIndex = 0;
            foreach (LandData landData in lands)
            {
                LandSpawner spawner = lands.Count > 0
                    ? LandsDataGenerator.MapObjectsGeneratorConfig.GetSpawnerForLand(landData)
                    : null;
                
                landData.GetMeshDraft();
                // Unity's object truth test treats a missing or destroyed spawner as false, so the
                // default spawner is used in that case.
                Land land = new Land(landData, spawner ? spawner : _defaultSpawner)
                {
                    GameObjectParent = _parent
                };
                _landsTree.Insert(land);
                AddMapObject(land); 
                // Pre-increment makes the last land report 1; with zero lands the loop body never
                // runs, so nothing divides by zero.
                Progress = ++currentIndex / count;
            }
            Progress = 1;
            
        }


        public IReadOnlyList<Land> GetLandsAt(Vector2 position, float size)
        {
            Rect rect = RectExtensions.FromPosition(position, size);
            return _landsTree.Search(ref rect);
        }

        public RTree<Land> GetResult() { return _landsTree; }
    }
}
