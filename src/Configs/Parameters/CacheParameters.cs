/*
 * Resolves where cached files go and how they are named. It turns a cache config, or a raw path,
 * into absolute directories, and can put each directory under a version subfolder.
 * EnumerateDirectories feeds ValidateDirectories, which creates every folder. The config
 * constructor and SetVersion both run that validation; the path constructor does not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MapOperator.Runtime.Utils.Extensions;

namespace MapOperator.Runtime.Configs.Parameters
{
    public class CacheParameters
    {
        private Version _version;
        private readonly string _cachePath;
        private readonly string[] _diskPaths;
 
        private readonly string _filePrefix;
        private readonly string _fileExtension;

        /// <summary>
        /// The cache path is set only when a relative path is configured; otherwise it stays null,
        /// and GetCachePath and EnumerateDirectories skip it.
        /// </summary>
        public CacheParameters(CacheConfig cacheConfig, Version version = null)
        {
            _version = version;
            if (!string.IsNullOrEmpty(cacheConfig.CachePath.RelativePath))
            {
                _cachePath = cacheConfig.CachePath.AbsolutePath;
            }
            _diskPaths = cacheConfig.DiskPaths.Select(p=>p.AbsolutePath).ToArray();
            _filePrefix = cacheConfig.FilePrefix;
            // Removes every dot from the extension, so ".msgp" becomes "msgp". GetFileName adds a
            // single dot back.
            _fileExtension = cacheConfig.FileExtension.Replace(".", "");
            ValidateDirectories();
        }
        
        /// <summary>
        /// Takes a path as given, sets no disk paths and does not create directories.
        /// </summary>
        public CacheParameters(string path, string filePrefix, string fileExtension, Version version = null)
        {
            _version = version;
            _cachePath = path;
            _filePrefix = filePrefix;
            _fileExtension = fileExtension.Replace(".", "");
            _diskPaths = Array.Empty<string>();
        }

        /// <summary>
        /// Changing the version changes every versioned path, so the new folders are created right
        /// away.
        /// </summary>
        public void SetVersion(Version version)
        {
            _version = version;
            ValidateDirectories();
        }

        public string GetCachePath()
        {
            return GetVersionedPath(_cachePath);
        }

        /// <summary>
        /// Yields disk paths first and the cache path last, each with the version applied. Empty
        /// entries are skipped.
        /// </summary>
        public IEnumerable<string> EnumerateDirectories()
        {
            foreach (var diskPath in _diskPaths)
            {
                if (!string.IsNullOrEmpty(diskPath))
                {
                    yield return GetVersionedPath(diskPath);
                }
            }
            var cachePath = GetCachePath();
            if (!string.IsNullOrEmpty(cachePath))
            {
                yield return cachePath;
            }
        }
        
        private string GetVersionedPath(string path)
        { 
            // Leaves the path as is if it is empty or there is no non-empty version. Otherwise it
            // appends the version as a subfolder.
            if (!string.IsNullOrEmpty(path) && _version != null && !_version.IsEmpty())
            {
                return Path.Combine(path, _version.ToString());
            }
            return path;
        }
        
        public void ValidateDirectories()
        {
            foreach (var path in EnumerateDirectories())
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Example: prefix "tile_", identifier "12_2048_1361" and extension "msgp" give
        /// "tile_12_2048_1361.msgp".
        /// </summary>
        public string GetFileName(string fileIdentifier)
        {
            return _filePrefix + fileIdentifier + "." + _fileExtension;
        }
    }
}
