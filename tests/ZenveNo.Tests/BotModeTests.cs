/*
 * Runs the app in bot mode with no bot name. The constructor sets both on the static sSetting, and
 * Dispose clears isBot and logs the licence user out so later tests start without them. The tests
 * cover the first start from the identity screen to adding accounts, a refused sign-in,
 * subscription pricing, and the paid-account cap on adding more. CheckedMain returns once the main
 * screen's RouterAuth holds a page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Xunit;
using ZenveNo.ViewModels;

namespace ZenveNo.Tests
{
    /// <summary>DrasavoBot: the identity step, the licence that the vendor stand-in always refuses, and the pricing behind it.</summary>
    public class BotModeTests : IDisposable
    {
        public BotModeTests()
        {
            sSetting.isBot = true;
            // Clearing the name is what makes TestData.Start open the identity screen first.
            sSetting.bot_name = null;
        }

        public void Dispose()
        {
            sSetting.isBot = false;
            sSetting.LogoutAuthUser();
        }

        /// <summary>The main screen once its licence check (refused by the stand-in) has run.</summary>
        static MainViewModel CheckedMain(MainWindowViewModel window)
        {
            var main = new MainViewModel(window);
            TestData.RunUntil(() => main.RouterAuth.NavigationStack.Count > 0);
            return main;
        }

        [AvaloniaFact]
        public void FirstStartAsksTheBotNameThenAddsAccounts()
        {
            var window = TestData.Start();
            var identity = Assert.IsType<IdentityViewModel>(window.Router.NavigationStack.Last());

            // An empty bot name is refused: Save leaves the identity screen on top.
            identity.Save();
            Assert.IsType<IdentityViewModel>(window.Router.NavigationStack.Last());

            identity.bot_name = "mybot";
            identity.Save();
            Assert.IsType<AddAccountViewModel>(window.Router.NavigationStack.Last());
            Assert.Equal("mybot", sSetting.bot_name);
        }

        [AvaloniaFact]
        public async Task SignInIsRefusedAndGivesNoLicence()
        {
            var main = CheckedMain(TestData.Start());
            var signIn = new AuthUserLoginViewModel(main) { username = "someone", password = "secret" };

            await signIn.SignIn();

            // After the refused sign-in, no hardware id is bound, the user stays unpaid and the
            // account info screen is never pushed.
            Assert.Null(sSetting.auth_user.hwid);
            Assert.False(sSetting.auth_user.paid);
            Assert.DoesNotContain(main.RouterAuth.NavigationStack, x => x is AuthUserInfoViewModel);
        }

        [AvaloniaFact]
        public void PricesFollowThePaidTierAndDaysLeft()
        {
            var main = CheckedMain(TestData.Start());
            sSetting.auth_user.paid_accounts_count = 10;
            // With paid_time 14.5 days ahead and 10 accounts paid, moving to 30 accounts is
            // expected to cost 8 / 30 × 15 = 4.0, and a 15-day renewal 11, each to three decimal
            // places.
            sSetting.auth_user.paid_time = DateTime.UtcNow.AddDays(14.5);
            var info = new AuthUserInfoViewModel(main);

            info.selected_accounts_count = info.accounts_count.Single(x => x.count == 30);
            info.selected_renew_days = info.renew_days.Single(x => x.count == 15);

            Assert.Equal(8.0 / 30 * 15, info.change_account_price, 3);
            Assert.Equal(11, info.renew_subscription_price, 3);
            info.selected_accounts_count = info.accounts_count.Single(x => x.count == 3);
            // A tier below the 10 accounts already paid costs nothing to change to.
            Assert.Equal(0, info.change_account_price);
        }

        [AvaloniaFact]
        public void AddMoreStopsAtThePaidAccountCount()
        {
            var window = TestData.Start();
            var main = CheckedMain(window);
            sSetting.Accounts.Add(new Account { username = "one" });
            sSetting.auth_user.hwid = "bound";
            sSetting.auth_user.paid = true;
            sSetting.auth_user.paid_accounts_count = 1;
            int pages = window.Router.NavigationStack.Count;

            // One account listed and one paid, so AddMore must leave the window's stack unchanged;
            // raising the paid count to 2 lets it open the add-account screen.
            main.AddMore();
            Assert.Equal(pages, window.Router.NavigationStack.Count);

            sSetting.auth_user.paid_accounts_count = 2;
            main.AddMore();
            Assert.IsType<AddAccountViewModel>(window.Router.NavigationStack.Last());
        }
    }
}
