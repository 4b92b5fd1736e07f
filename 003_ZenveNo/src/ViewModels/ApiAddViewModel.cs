using ReactiveUI;

namespace ZenveNo.ViewModels
{
    /// <summary>
    /// The selected account's marketplace key: pasted, or fetched through its Steam session.
    /// </summary>
    public class ApiAddViewModel : ReactiveObject, IRoutableViewModel
    {
        private MainViewModel mainViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get; } = "ApiAddViewModel";

        public ApiAddViewModel(MainViewModel screen)
        {
            mainViewModel = screen;
            HostScreen = screen;
        }
    }
}
