/*
 * Caches the state of each generator for one map generation in a single binary file, keyed by the
 * generator's runtime type. Generators push bytes into an in-memory dictionary through
 * SerializeGenerator, and SaveFile writes that dictionary out. On a later run, LoadFile reads the
 * file back so DeserializeGenerator can hand each generator its stored bytes. When the map config
 * turns caching off, the constructor sets only the flag and every public method returns early, so
 * the other fields stay unset and unused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Generators;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Generators.Runners;
using UnityEngine;

namespace MapOperator.Runtime.Serializers
{
    internal sealed class MapSerializer
    {
        private static readonly Version Version = new Version(0, 1);
        
        private readonly GenerationID _generationID;
        private readonly CacheParameters _cacheParameters;
        /// <summary>
        /// Holds the raw bytes for each generator type. A type appears at most once, because both
        /// paths that fill it use Add, which throws on a duplicate key.
        /// </summary>
        private readonly Dictionary<Type, byte[]> _data;
        private readonly bool _active;

        public MapSerializer(GenerationID generationID, MapConfig mapConfig)
        {
            _active = mapConfig.UseCache;

            if (!_active)
            {
                return;
            }

            _generationID = generationID;
            _cacheParameters = new CacheParameters(mapConfig.LocalDataCache, Version);
            _data = new Dictionary<Type, byte[]>();
        }

        public void LoadFile()
        {
            if (!_active)
            {
                return;
            }

            var assembly = typeof(MapGenerator).Assembly;
            string path = null;

            try
            {
                path = Path.Combine(_cacheParameters.GetCachePath(), _cacheParameters.GetFileName(_generationID.ToString()));

                if (!File.Exists(path))
                {
                    return;
                }

                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (BinaryReader reader = new BinaryReader(fs))
                    {
                        // The file is a run of records up to end of stream: the type's full name
                        // as a length-prefixed string, an Int32 byte count, then that many bytes.
                        // Names are resolved only in the assembly that holds MapGenerator.
                        while (fs.Position < fs.Length)
                        {
                            var type = assembly.GetType(reader.ReadString());
                            var length = reader.ReadInt32();
                            var data = reader.ReadBytes(length);
                            // ReadBytes returns fewer bytes at end of file instead of throwing, so
                            // a short read is turned into an exception here to reach the catch.
                            if (data.Length != length)
                                throw new EndOfStreamException();
                            _data.Add(type, data);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // A truncated or corrupt file is dropped whole, so the generation runs afresh and
                // saves a new file.
                Debug.LogError($"Exception during loading file: {_cacheParameters} - {exception}");
                _data.Clear();
                if (path != null)
                    File.Delete(path);
            }
        }

        public void SaveFile()
        {
            if (!_active)
            {
                return;
            }

            try
            {
                if (string.IsNullOrEmpty(_cacheParameters.GetCachePath()))
                {
                    return;
                }

                var path = Path.Combine(_cacheParameters.GetCachePath(), _cacheParameters.GetFileName(_generationID.ToString()));

                // An existing file is left untouched. A file is replaced only after LoadFile has
                // deleted it for failing to load.
                if (File.Exists(path))
                {
                    return;
                }

                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    using (BinaryWriter writer = new BinaryWriter(fs))
                    {
                        foreach (var data in _data)
                        {
                            // Writes records in the layout LoadFile expects: type name, byte
                            // count, bytes. A type without a full name aborts the save into the
                            // catch.
                            writer.Write(data.Key.FullName ?? throw new InvalidOperationException());
                            writer.Write(data.Value.Length);
                            writer.Write(data.Value);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.LogError($"Exception during saving file: {_cacheParameters} - {exception}");
            }
        }

        public void SerializeGenerator(ISerializedGenerator serializedGenerator)
        {
            if (!_active)
            {
                return;
            }

            var type = serializedGenerator.GetType();

            // Each generator type may add data once per serializer; a second call for the same
            // type throws instead of overwriting.
            if (_data.ContainsKey(type))
            {
                throw new AggregateException($"Cached map data, already contains type {type}");
            }

            var bytes = serializedGenerator.SerializeGenerator();
            _data.Add(type, bytes);
        }

        public void DeserializeGenerator(ISerializedGenerator serializedGenerator)
        {
            if (!_active)
            {
                return;
            }

            var type = serializedGenerator.GetType();

            // A type missing from the loaded data throws. HasData only says that some data was
            // loaded, not that it includes this type.
            if (_data.ContainsKey(type))
            {
                var bytes = _data[type];
                serializedGenerator.DeserializeGenerator(bytes);
            }
            else
            {
                throw new AggregateException($"Cached map data, don't contains type {type}");
            }
        }

        public bool HasData()
        {
            // The null-conditional makes this false when caching is off, because the dictionary is
            // then never created.
            return _data?.Count > 0;
        }
    }
}
