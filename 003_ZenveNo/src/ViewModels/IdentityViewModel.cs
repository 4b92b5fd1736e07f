using ReactiveUI;

namespace ZenveNo.ViewModels
{
    /// <summary>
    /// Bot mode's first screen: the bot's name, stored in the settings. Then the program goes on
    /// as at any start: the add-account screen, or the main screen once accounts exist.
    /// </summary>
    public class IdentityViewModel : ReactiveObject, IRoutableViewModel
    {
        private MainWindowViewModel mainWindowViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get; } = "IdentityViewModel";

        public string bot_name { get; set; }

        public IdentityViewModel(MainWindowViewModel screen)
        {
            mainWindowViewModel = screen;
            HostScreen = screen;
        }

        public void Save()
        {
            if (string.IsNullOrWhiteSpace(bot_name))
            {
                SystemTray.Notifi(Translator.GetText("Enter the bot name"));
                return;
            }
            sSetting.bot_name = bot_name.Trim();
            sSetting.SaveSetting();
            sSetting.WindowSettings.min_height = 740;
            sSetting.WindowSettings.max_height = 3000;
            if (sSetting.Accounts.Count == 0)
            {
                mainWindowViewModel.Router.Navigate.Execute(new AddAccountViewModel(mainWindowViewModel));
            }
            else
            {
                mainWindowViewModel.Router.Navigate.Execute(new MainViewModel(mainWindowViewModel));
            }
        }
    }
}
