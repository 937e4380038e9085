using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    /// <summary>
    /// Where a cache lives on disk and how its files are named: the writable cache folder, extra
    /// read-only folders searched first (e.g. data shipped with the build), and the file name
    /// prefix and extension. An empty cache path turns writing off.
    /// </summary>
    [Serializable]
    public class CacheConfig
    {
        [SerializeField] private DirectoryPath cachePath = new DirectoryPath();
        [SerializeField] private DirectoryPath[] diskPaths = Array.Empty<DirectoryPath>();
        [SerializeField] private string filePrefix = string.Empty;
        [SerializeField] private string fileExtension = string.Empty;

        public CacheConfig()
        {
        }

        public CacheConfig(DirectoryPath cachePath, string filePrefix, string fileExtension,
            params DirectoryPath[] diskPaths)
        {
            this.cachePath = cachePath;
            this.filePrefix = filePrefix;
            this.fileExtension = fileExtension;
            this.diskPaths = diskPaths;
        }

        public DirectoryPath CachePath => cachePath ?? new DirectoryPath();
        public IEnumerable<DirectoryPath> DiskPaths => diskPaths ?? Array.Empty<DirectoryPath>();
        public string FilePrefix => filePrefix ?? string.Empty;
        public string FileExtension => fileExtension ?? string.Empty;
    }
}
