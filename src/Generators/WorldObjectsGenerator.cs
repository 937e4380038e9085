/*
 * Sets the injected WorldObjects running, then yields on the main thread until both its MapObjects
 * and ObjectCreating collections are empty, after which it destroys the WorldObjects object and
 * clears PoiBannersGenerator.Instance.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Collision;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Utils.Attributes;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    public class WorldObjectsGenerator : Generator, IHasResult<WorldObjects>
    {
        [GeneratorInject(false)] private WorldObjects _worldObjects;
    
        protected override bool RunOnMainThread => true;

        protected override async Task GenerateAsync(CancellationToken token)
        {
            _worldObjects.Run = true;
            // If the queues never drain, this loop ends only when generation is cancelled.
            while (_worldObjects.MapObjects.Count > 0 || _worldObjects.ObjectCreating.Count > 0)
            {
                // Cancellation is checked on every pass, before each yield.
                token.ThrowIfCancellationRequested();
                await Task.Yield();
            }

            // Unity destroys the object at the end of the frame; GetResult still returns this
            // reference, which Unity then reports as null.
            Object.Destroy(_worldObjects);
            PoiBannersGenerator.Instance = null;
        }

        public WorldObjects GetResult()
        {
            return _worldObjects;
        }
    }
}
