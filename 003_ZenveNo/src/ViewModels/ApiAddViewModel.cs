using System.Threading.Tasks;
using ReactiveUI;

namespace ZenveNo.ViewModels
{
    /// <summary>
    /// The selected account's marketplace key: pasted, or fetched through its Steam session. Once
    /// the account has a working key, the main screen shows its status panel.
    /// </summary>
    public class ApiAddViewModel : ReactiveObject, IRoutableViewModel
    {
        private MainViewModel mainViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get; } = "ApiAddViewModel";

        public Account account { get; } = sSetting.SelectedAccount.Account;
        public string api_key { get; set; }

        bool _enable_button = true;
        public bool enable_button { get => _enable_button; set => this.RaiseAndSetIfChanged(ref _enable_button, value); }

        public ApiAddViewModel(MainViewModel screen)
        {
            mainViewModel = screen;
            HostScreen = screen;
        }

        /// <summary>Keeps the pasted key if the marketplace takes it; otherwise a notice says why.</summary>
        public async Task<bool> Save()
        {
            if (string.IsNullOrWhiteSpace(api_key))
            {
                SystemTray.Notifi(Translator.GetText("Enter the marketplace key"));
                return false;
            }
            enable_button = false;
            try
            {
                return await Task.Run(() =>
                {
                    account.drasavo_api = api_key.Trim();
                    bool ok = account.CheckDrasavoApi(out string result, true, true);
                    if (ok)
                    {
                        sSetting.SaveSetting();
                        account.ChangedNotification();
                    }
                    return ok;
                });
            }
            finally
            {
                enable_button = true;
            }
        }

        public async Task Fetch()
        {
            enable_button = false;
            await Task.Run(() => account.GetDrasavoApi(true));
            enable_button = true;
        }
    }
}
