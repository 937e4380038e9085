/*
 * Reads cache files from disk. Each lookup walks the cache directories in enumeration order and
 * returns the first file with non-empty content, so an empty or unreadable file in an earlier
 * directory does not hide one in a later directory. Read errors are logged and treated like a
 * missing file. The byte-array methods return the shared empty array on a miss rather than null.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Providers.IO
{
    public static class FileReader
    {
        #region Structs

        /// <summary>
        /// Pairs loaded bytes with the path they came from; a default instance has null Data and
        /// Path, and HasData reports false for it.
        /// </summary>
        public struct Result
        {
            public byte[] Data;
            public string Path;

            public bool HasData()
            {
                return Data is { Length: > 0 };
            }
        }

        #endregion

        /// <summary>
        /// This shared zero-length array is returned for every miss, so callers test for emptiness
        /// rather than null.
        /// </summary>
        public static readonly byte[] EmptyResult = Array.Empty<byte>();

        public static async Task<Result> LoadFromDiskWithPathAsync(CacheParameters cache, string fileName,
            CancellationToken token)
        {
            foreach (var dir in cache.EnumerateDirectories())
            {
                var absolutePath = Path.Combine(dir, fileName);
                var loadedData = await ReadFileAsync(absolutePath, token);
                if (!loadedData.IsNullOrEmpty())
                    return new Result { Data = loadedData, Path = absolutePath };
                // The token is checked only after a miss, so a cancelled read that came back empty
                // stops the search instead of trying further directories.
                token.ThrowIfCancellationRequested();
            }

            return default;
        }

        public static async Task<byte[]> LoadFromDiskAsync(CacheParameters cache, string fileName,
            CancellationToken token)
        {
            foreach (var dir in cache.EnumerateDirectories())
            {
                var loadedData = await ReadFileAsync(Path.Combine(dir, fileName), token);
                if (!loadedData.IsNullOrEmpty())
                    return loadedData;
                token.ThrowIfCancellationRequested();
            }

            return EmptyResult;
        }

        /// <summary>
        /// Synchronous counterpart of LoadFromDiskAsync, with the same search order and no
        /// cancellation.
        /// </summary>
        public static byte[] Load(CacheParameters cache, string fileName)
        {
            foreach (var dir in cache.EnumerateDirectories())
            {
                var loadedData = ReadFile(Path.Combine(dir, fileName));
                if (!loadedData.IsNullOrEmpty())
                    return loadedData;
            }

            return EmptyResult;
        }

        public static async Task<byte[]> ReadFileAsync(string path, CancellationToken token)
        {
            try
            {
                // A missing file is not an error; it returns the empty array without logging.
                if (File.Exists(path))
                {
                    await using var sourceStream = new FileStream(path, FileMode.Open, FileAccess.Read,
                        FileShare.Read);
                    var buffer = new byte[sourceStream.Length];
                    await sourceStream.ReadAsync(buffer, 0, (int)sourceStream.Length, token);
                    return buffer;
                }
            }
            catch (Exception e)
            {
                // Cancellation returns the empty array silently, while any other failure is logged
                // first.
                if (e is not OperationCanceledException)
                    Debug.LogError("Failed to load file: " + path + " - " + e);
            }

            return EmptyResult;
        }

        public static byte[] ReadFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    using var sourceStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    var buffer = new byte[sourceStream.Length];
                    sourceStream.Read(buffer, 0, (int)sourceStream.Length);
                    return buffer;
                }
            }
            catch (Exception e)
            {
                if (e is not OperationCanceledException)
                    Debug.LogError("Failed to load file: " + path + " - " + e);
            }

            return EmptyResult;
        }
    }
}
