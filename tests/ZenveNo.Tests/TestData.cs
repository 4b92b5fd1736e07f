using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Avalonia.Threading;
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

        /// <summary>Points the price server at the stand-in, in the settings file the program reads at start.</summary>
        public static void UseStandIns()
        {
            sSetting.setting.price_server = "http://127.0.0.1";
            sSetting.SaveSetting();
        }

        /// <summary>Runs the UI thread's jobs until the condition holds (10 s at most).</summary>
        public static void RunUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Dispatcher.UIThread.RunJobs();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(condition(), "timed out");
        }
    }
}
