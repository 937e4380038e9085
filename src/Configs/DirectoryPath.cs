using System;
using System.IO;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    /// <summary>
    /// A folder given as a path relative to a base directory: the application's persistent data
    /// folder, its streaming assets folder, or (System) the file system itself, where the path is
    /// taken as written (absolute, or relative to the working directory).
    /// </summary>
    [Serializable]
    public class DirectoryPath
    {
        [SerializeField] private DirectoryType directoryType = DirectoryType.Persistent;
        [SerializeField] private string relativePath = string.Empty;

        public DirectoryPath()
        {
        }

        public DirectoryPath(DirectoryType directoryType, string relativePath)
        {
            this.directoryType = directoryType;
            this.relativePath = relativePath;
        }

        public DirectoryType DirectoryType => directoryType;
        public string RelativePath => relativePath;

        public string AbsolutePath
        {
            get
            {
                string path = relativePath ?? string.Empty;
                switch (directoryType)
                {
                    case DirectoryType.Persistent:
                        return Path.GetFullPath(Path.Combine(Application.persistentDataPath, path));
                    case DirectoryType.StreamingAssets:
                        return Path.GetFullPath(Path.Combine(Application.streamingAssetsPath, path));
                    default:
                        return Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
                }
            }
        }

        public override string ToString() => $"{directoryType}:{relativePath}";
    }
}
