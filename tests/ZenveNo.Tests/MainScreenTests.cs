using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Xunit;
using ZenveNo.ViewModels;

namespace ZenveNo.Tests
{
    /// <summary>The main screen's bulk jobs, through MainViewModel, with two accounts against the stand-ins.</summary>
    public class MainScreenTests
    {
        [AvaloniaFact]
        public async Task TransferFindAndRemoveDuplicate()
        {
            var window = TestData.Start();
            var alice = await TestData.Add(window, TestData.alice);
            var bob = await TestData.Add(window, TestData.bob);
            await Task.Run(() => { alice.GetDrasavoApi(false); bob.GetDrasavoApi(false); });
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            double aliceBefore = alice.balance, bobBefore = bob.balance;
            var main = new MainViewModel(window);

            // Find by part of the name selects that account; then every other balance goes to it.
            main.find_account = "BOB";
            Assert.Same(bob, sSetting.SelectedAccount.Account);
            var reports = Path.Combine(LocalPath.localFolder, "Transfers");
            int before = Directory.Exists(reports) ? Directory.GetFiles(reports).Length : 0;
            main.Transfer();
            TestData.RunUntil(() => Directory.Exists(reports) && Directory.GetFiles(reports).Length > before &&
                                    File.ReadAllText(Directory.GetFiles(reports).OrderBy(File.GetLastWriteTime).Last()).Contains("Transferred"));
            TestData.RunUntil(() => alice.balance == 0);
            Assert.Equal(0, alice.balance);
            await Task.Run(() => bob.CheckDrasavoApi(out _, false, false));
            TestData.RunUntil(() => bob.balance == aliceBefore + bobBefore);

            // A second copy of an account is removed, the first kept.
            await TestData.Add(window, TestData.alice);
            Assert.Equal(3, sSetting.Accounts.Count);
            main.RemoveDuplicate();
            Assert.Equal(new[] { alice, bob }, sSetting.Accounts.ToArray());

            // Accounts not logged in yet (no steamid) are no copies of each other.
            var carol = new Account { username = "carol" };
            var dave = new Account { username = "dave" };
            sSetting.Accounts.Add(carol);
            sSetting.Accounts.Add(dave);
            main.RemoveDuplicate();
            Assert.Equal(new[] { alice, bob, carol, dave }, sSetting.Accounts.ToArray());
        }

        /// <summary>Each change of language builds a new main screen; only the newest answers the accounts' changes.</summary>
        [AvaloniaFact]
        public async Task ChangingLanguageLeavesOneScreenListening()
        {
            var window = TestData.Start();
            var alice = await TestData.Add(window, TestData.alice);
            var saved = sSetting.setting.language;
            try
            {
                foreach (var name in new[] { "Russian", "English" })
                    ((MainViewModel)window.Router.NavigationStack.Last()).language = Translator.languages.Single(x => x.name == name);
                int screens = window.Router.NavigationStack.Count;

                // Removing the last account opens the add-account screen, once.
                alice.RemoveFromList();
                TestData.RunUntil(() => window.Router.NavigationStack.Last() is AddAccountViewModel);
                Assert.Equal(screens + 1, window.Router.NavigationStack.Count);
            }
            finally
            {
                Translator.SetLanguage(saved);
            }
        }
    }
}
