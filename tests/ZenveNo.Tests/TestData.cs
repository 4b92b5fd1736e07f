using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia.Threading;
using Xunit;
using ZenveNo.ViewModels;
using ZenveNo.Views;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenveNo.Tests
{
    /// <summary>Gives the whole test run one scratch data folder (LocalPath.localFolder lies under XDG_DATA_HOME).</summary>
    static class TestData
    {
        public static readonly (string login, string password, string shared_secret, string identity_secret, string steamid) alice =
            ("alice_trader", "alice-pass-1", "qsbmWKIUKAb7tQKA+vFH/b/i+ow=", "KJUj+m2vmC0TeHK0M+wMUL7BH0Q=", "76561198000000001");
        public static readonly (string login, string password, string shared_secret, string identity_secret, string steamid) bob =
            ("bob_buyer", "bob-pass-2", "GJSW1Juw6vYfsKRNZeONI+SMEPo=", "w9tvJWjsP/tr4J1VemqJv9IhgLk=", "76561198000000002");

        public static readonly string root = Path.Combine(Path.GetTempPath(), "zenveno-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
        }

        /// <summary>
        /// A first start: the stand-ins back to their seed, no accounts, and the price server pointed
        /// at the stand-in in the settings file the program reads at start.
        /// </summary>
        public static void UseStandIns()
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                client.PostAsync("https://steamcommunity.com/stand-in/reset", null).Result.EnsureSuccessStatusCode();
            }
            sSetting.Accounts.Clear();
            sSetting.SelectedAccount.Account = null;
            sSetting.setting.price_server = "http://127.0.0.1";
            sSetting.SaveSetting();
        }

        /// <summary>Runs the UI thread's jobs until the condition holds (10 s unless told).</summary>
        public static void RunUntil(Func<bool> condition, int seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                Dispatcher.UIThread.RunJobs();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(condition(), "timed out");
        }

        /// <summary>Adds a seeded Steam account through the add-account screen, as a user does.</summary>
        public static async System.Threading.Tasks.Task<Account> Add(MainWindowViewModel window, (string login, string password, string shared_secret, string identity_secret, string steamid) seed)
        {
            var screen = new AddAccountViewModel(window) { login = seed.login, password = seed.password, shared_secret = seed.shared_secret, identity_secret = seed.identity_secret };
            Assert.True(await screen.Add());
            return sSetting.Accounts.Last();
        }

        /// <summary>Lists an item as a seller in another program does, straight through the marketplace stand-in.</summary>
        public static async System.Threading.Tasks.Task List(string key, long item_id, long price)
        {
            using var client = new System.Net.Http.HttpClient();
            var body = new System.Net.Http.StringContent("{\"items\":[{\"item_id\":" + item_id + ",\"price\":" + price + "}]}", System.Text.Encoding.UTF8, "application/json");
            (await client.PostAsync("https://drasavo.com/api/v1/list-items-steam?api=" + key, body)).EnsureSuccessStatusCode();
        }

        /// <summary>The program started as a user starts it (window and all), on a first start, up to its first screen.</summary>
        public static MainWindowViewModel Start()
        {
            UseStandIns();
            var window = (MainWindowViewModel)new MainWindow().DataContext;
            RunUntil(() => window.Router.NavigationStack.Count > 0);
            return window;
        }
    }
}
