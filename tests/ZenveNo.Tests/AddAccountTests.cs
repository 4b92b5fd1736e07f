/*
 * Drives AddAccountViewModel.Add for alice's login. A correct password with both guard secrets
 * saves one account and selects it, with its steamid, profile URL, API key, trade link token and
 * steamLoginSecure cookie. It also writes a maFile named by the steamid and puts the steamid in
 * settings.json. That maFile then supplies the secrets on a second add. A wrong or empty password,
 * or an empty shared secret, makes Add return false.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Xunit;
using ZenveNo.ViewModels;

namespace ZenveNo.Tests
{
    /// <summary>Adding Steam accounts through the add-account screen against the Steam stand-in.</summary>
    public class AddAccountTests
    {
        /// <summary>
        /// Every screen starts with alice's login and both secrets filled, so each test changes
        /// only the password or the one field it blanks.
        /// </summary>
        static AddAccountViewModel Screen(string password) => new AddAccountViewModel(TestData.Start())
        {
            login = TestData.alice.login,
            password = password,
            shared_secret = TestData.alice.shared_secret,
            identity_secret = TestData.alice.identity_secret
        };

        [AvaloniaFact]
        public async Task AddsTheAccountWithItsSessionKeyAndGuardFile()
        {
            Assert.True(await Screen(TestData.alice.password).Add());

            var account = sSetting.Accounts.Single();
            Assert.Same(account, sSetting.SelectedAccount.Account);
            Assert.Equal(TestData.alice.steamid, account.steamid);
            Assert.Equal("profiles/" + TestData.alice.steamid, account.account_url);
            Assert.False(string.IsNullOrEmpty(account.steam_api));
            Assert.Contains("&token=", account.trade_url);
            Assert.True(account.cookies.ContainsKey("steamLoginSecure"));
            Assert.True(File.Exists(Path.Combine(LocalPath.localFolder, "maFiles", TestData.alice.steamid + ".maFile")));
            Assert.Contains(TestData.alice.steamid, File.ReadAllText(Path.Combine(LocalPath.localFolder, "settings.json")));

            // The guard file it saved brings the secrets for the next add.
            var byFile = Screen(TestData.alice.password);
            // With both secrets cleared, the add can succeed only from the maFile, so the shared
            // secret checked below must have come from the file.
            byFile.shared_secret = byFile.identity_secret = null;
            byFile.ma_file = Path.Combine(LocalPath.localFolder, "maFiles", TestData.alice.steamid + ".maFile");
            Assert.True(await byFile.Add());
            Assert.Equal(TestData.alice.shared_secret, sSetting.Accounts.Last().steamGuardAccount.SharedSecret);
        }

        [AvaloniaFact]
        public async Task WrongPasswordOrEmptyFieldAddsNothing()
        {
            Assert.False(await Screen("wrong").Add());
            Assert.False(await Screen("").Add());
            var noGuard = Screen(TestData.alice.password);
            noGuard.shared_secret = "";
            Assert.False(await noGuard.Add());
            // None of the three refused adds may leave an account in the list.
            Assert.Empty(sSetting.Accounts);
        }
    }
}
