/*
 * Tests the program's start. The first test calls UseStandIns and then builds MainWindow. It
 * checks the fetched API addresses, the SQLite tables, the price server saved in settings.json,
 * the first screen, and a fetched RUB rate. The second test checks that a switch changed on an
 * account is still there when the settings are read again after the window closes.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Microsoft.EntityFrameworkCore;
using Xunit;
using ZenveNo.Util;
using ZenveNo.ViewModels;
using ZenveNo.Views;

namespace ZenveNo.Tests
{
    /// <summary>The program's start against the stand-ins (stubs/start must be running).</summary>
    public class StartupTests
    {
        [AvaloniaFact]
        public void StartFetchesAddressesMakesTablesKeepsSettingsAndOpensAddAccount()
        {
            TestData.UseStandIns();

            var window = new MainWindow();
            var viewModel = (MainWindowViewModel)window.DataContext;

            Assert.Equal("https://drasavo.com/api/v1/", LinkGenerator.drasavo_api_v1);
            Assert.Equal("wss://drasavo.com/ws", LinkGenerator.drasavo_wss);
            using (var db = new DataBase())
            {
                // EF Core maps a raw scalar query by a column named Value, hence the alias.
                var tables = db.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList();
                // Subset takes the superset first, so the four tables must exist and other tables
                // may also be there.
                Assert.Subset(tables.ToHashSet(), new[] { "Sales", "Purchases", "Orders", "TradeLinks" }.ToHashSet());
            }
            Assert.Contains("\"price_server\": \"http://127.0.0.1\"", File.ReadAllText(Path.Combine(LocalPath.localFolder, "settings.json")));

            // Navigation to the first screen runs as queued UI jobs, so they must be pumped before
            // the stack is read.
            TestData.RunUntil(() => viewModel.Router.NavigationStack.Count > 0);
            Assert.IsType<AddAccountViewModel>(viewModel.Router.NavigationStack.Last());
            Assert.True(Conversion.currencies.Single(c => c.name == "RUB").rate > 1);
        }

        /// <summary>A switch set on the account panel is in settings.json once the window is closed, and so after a restart.</summary>
        [AvaloniaFact]
        public async System.Threading.Tasks.Task SwitchOutlivesClosingTheWindow()
        {
            TestData.UseStandIns();
            var window = new MainWindow();
            var alice = await TestData.Add((MainWindowViewModel)window.DataContext, TestData.alice);

            alice.exposure_enable = true;
            window.Show();
            window.Close();

            // Settings are reloaded from the file, so the assertion reads what was written when
            // the window closed.
            sSetting.LoadSetting();
            Assert.True(sSetting.Accounts.Single().exposure_enable);
        }
    }
}
