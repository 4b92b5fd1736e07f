using ReactiveUI;

namespace ZenveNo.ViewModels
{
    /// <summary>
    /// The selected account's status panel.
    /// </summary>
    public class AccountStatusViewModel : ReactiveObject, IRoutableViewModel
    {
        private MainViewModel mainViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get; } = "AccountStatusViewModel";

        public AccountStatusViewModel(MainViewModel screen)
        {
            mainViewModel = screen;
            HostScreen = screen;
        }
    }
}
