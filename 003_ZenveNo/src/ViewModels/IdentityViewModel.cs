using ReactiveUI;

namespace ZenveNo.ViewModels
{
    /// <summary>
    /// Bot mode's first screen: the bot's name.
    /// </summary>
    public class IdentityViewModel : ReactiveObject, IRoutableViewModel
    {
        private MainWindowViewModel mainWindowViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get; } = "IdentityViewModel";

        public IdentityViewModel(MainWindowViewModel screen)
        {
            mainWindowViewModel = screen;
            HostScreen = screen;
        }
    }
}
