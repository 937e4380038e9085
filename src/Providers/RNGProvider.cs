/*
 * Holds a session seed, taken from the map config or generated as eight uppercase characters from
 * a random file name. It derives per-object generators by hashing that seed with the owner's type
 * name and an id.
 */
using System.IO;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Utils.Extensions;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Providers
{
    public class RNGProvider
    {
        private RNGProvider(string seed)
        {
            if (string.IsNullOrEmpty(seed))
                Seed = RandomizeSeed();
            else
                Seed = seed;
        }

        public RNGProvider(MapConfig mapConfig) : this(mapConfig.Seed)
        {
        }

        public string Seed { get; }

        public static RNGProvider Create(string seed)
        {
            return new RNGProvider(seed);
        }

        public Random GetRNG(object owner, int id = 0)
        {
            // The same seed, type and id always give the same generator. For example, seed
            // ABCD1234, an owner of type Foo and id 2 hash the string ABCD1234Foo2, so instances
            // of one type share a sequence unless their ids differ.
            var objSeed = (Seed + owner.GetType().Name + id).GetDeterministicHashCode();

            Debug.Log($"Object {owner} gets seed: {objSeed}");
            return new Random(objSeed);
        }

        private string RandomizeSeed()
        {
            return Path.GetRandomFileName().Substring(0, 8).ToUpper();
        }
    }
}
