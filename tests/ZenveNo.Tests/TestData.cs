using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenveNo.Tests
{
    /// <summary>Gives the whole test run one scratch data folder (LocalPath.localFolder lies under XDG_DATA_HOME).</summary>
    static class TestData
    {
        public static readonly string root = Path.Combine(Path.GetTempPath(), "zenveno-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
        }
    }
}
