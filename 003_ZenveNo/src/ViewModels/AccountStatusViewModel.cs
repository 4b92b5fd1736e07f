using ReactiveUI;

namespace ZenveNo.ViewModels
{
    /// <summary>
    /// The selected account's status panel: its state, balance and switches, and the way to its
    /// logs and its guard-code screen.
    /// </summary>
    public class AccountStatusViewModel : ReactiveObject, IRoutableViewModel
    {
        private MainViewModel mainViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get; } = "AccountStatusViewModel";

        public Account account { get; } = sSetting.SelectedAccount.Account;

        public AccountStatusViewModel(MainViewModel screen)
        {
            mainViewModel = screen;
            HostScreen = screen;
        }

        public void OpenAcceptsLog()
        {
            HostScreen.Router.Navigate.Execute(new LogViewModel(mainViewModel, true));
        }

        public void OpenSendsLog()
        {
            HostScreen.Router.Navigate.Execute(new LogViewModel(mainViewModel, false));
        }

        public void OpenGuard()
        {
            HostScreen.Router.Navigate.Execute(new SdaViewModel(mainViewModel));
        }
    }
}
