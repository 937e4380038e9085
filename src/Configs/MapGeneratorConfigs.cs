/*
 * Keeps an ordered list of generator configs as a ScriptableObject asset and makes it enumerable.
 * Every lookup scans the list in order. GetConfig returns the first config of the requested type
 * or throws ArgumentException. The HasConfig overloads test whether any entry matches, and
 * GetCollidingObjectsConfig collects every entry that is a CollidingObjectConfig.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    [CreateAssetMenu(fileName = "MapGeneratorConfigs", menuName = "MapOperator/Configs/MapGeneratorConfigs")]
    public class MapGeneratorConfigs : ScriptableObject, IEnumerable<GeneratorConfig>
    {
        [SerializeField] private List<GeneratorConfig> configs = new List<GeneratorConfig>();
        public List<GeneratorConfig> Configs { get => configs;
            private set => configs = value; }

        public IEnumerator<GeneratorConfig> GetEnumerator() => Configs.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Configs.GetEnumerator();

        public T GetConfig<T>() where T : GeneratorConfig
        {
            // FirstOrDefault takes the earliest match, so if two configs of one type are listed,
            // the first one wins. Subclasses of T also match.
            var result = configs.FirstOrDefault(c => c is T) as T;
            if (result == null)
            {
                throw new System.ArgumentException(string.Format(@"Don't contains config of type {0}", typeof(T)));
            }
            return result;
        }

        public bool HasConfig<T>() where T : GeneratorConfig
        {
            return configs.Any(c => c is T);
        }

        public bool HasConfig(Type type)
        {
            // IsInstanceOfType also accepts derived types, like the generic overload does. Null
            // entries never match.
            return configs.Any(type.IsInstanceOfType);
        }

        public List<CollidingObjectConfig> GetCollidingObjectsConfig()
        {
            var result = new List<CollidingObjectConfig>();
            // A missing serialized list yields an empty result rather than null.
            if (configs == null)
            {
                return result;
            }

            foreach (var config in configs)
            {
                if (config is CollidingObjectConfig collidingConfig)
                {
                    result.Add(collidingConfig);
                }
            }

            return result;
        }
    }
}
