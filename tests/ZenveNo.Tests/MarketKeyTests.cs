/*
 * Adds alice and checks her marketplace key. GetDrasavoApi fetches a key that CheckDrasavoApi
 * accepts, filling the account id and bringing P2P status online. ApiAddViewModel.Save refuses a
 * made-up key and keeps nothing. Once her Steam session is dropped on the server, FindApi fails
 * until MainViewModel.ReloginAccount logs her in again.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Xunit;
using ZenveNo.ViewModels;

namespace ZenveNo.Tests
{
    /// <summary>The account's session and its marketplace key, against the Steam and marketplace stand-ins.</summary>
    public class MarketKeyTests
    {
        [AvaloniaFact]
        public async Task KeyIsFetchedThroughSteamAndChecked()
        {
            var account = await TestData.Add(TestData.Start(), TestData.alice);

            await Task.Run(() => account.GetDrasavoApi(false));

            Assert.False(string.IsNullOrEmpty(account.drasavo_api));
            Assert.True(await Task.Run(() => account.CheckDrasavoApi(out _, true, false)));
            Assert.False(string.IsNullOrEmpty(account.id));
            // P2P status is waited for rather than asserted at once.
            TestData.RunUntil(() => account.can_p2p_status == Status.online);
        }

        [AvaloniaFact]
        public async Task WrongKeyIsRefusedAndNotKept()
        {
            var window = TestData.Start();
            var account = await TestData.Add(window, TestData.alice);
            var screen = new ApiAddViewModel(new MainViewModel(window)) { api_key = "not-a-key" };

            Assert.False(await screen.Save());
            Assert.Null(account.drasavo_api);
        }

        [AvaloniaFact]
        public async Task AccountWhoseSessionWasDroppedLogsInAgain()
        {
            var window = TestData.Start();
            var account = await TestData.Add(window, TestData.alice);
            using (var client = new HttpClient())
            {
                (await client.PostAsync("https://steamcommunity.com/stand-in/drop-session?steamid=" + account.steamid, null)).EnsureSuccessStatusCode();
            }
            Assert.False(await Task.Run(() => account.FindApi(out _)));

            var main = new MainViewModel(window);
            Assert.True(await Task.Run(() => main.ReloginAccount(account)));

            Assert.Equal(Status.online, account.status);
            Assert.True(await Task.Run(() => account.FindApi(out _)));
            Assert.False(string.IsNullOrEmpty(account.drasavo_api));
        }
    }
}
