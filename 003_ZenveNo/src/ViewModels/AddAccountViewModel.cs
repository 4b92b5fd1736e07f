using ReactiveUI;

namespace ZenveNo.ViewModels
{
    /// <summary>
    /// The screen that adds a Steam account.
    /// </summary>
    public class AddAccountViewModel : ReactiveObject, IRoutableViewModel
    {
        private MainWindowViewModel mainWindowViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get; } = "AddAccountViewModel";

        public AddAccountViewModel(MainWindowViewModel screen)
        {
            mainWindowViewModel = screen;
            HostScreen = screen;
        }
    }
}
