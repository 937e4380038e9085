using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MapOperator.Tests
{
    internal static class TestRun
    {
        /// <summary>
        /// Each run keeps the engine's data folders (caches of tiles, navigation and results) in a
        /// new temporary folder, so no run reads what an earlier one left.
        /// </summary>
        [ModuleInitializer]
        internal static void UseFreshDataFolders()
        {
            var folder = Path.Combine(Path.GetTempPath(), "MapOperator.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("TMPDIR", folder);
        }
    }
}
