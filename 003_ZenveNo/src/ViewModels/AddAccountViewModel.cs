/*
 * Collects a new account's login, password, guard secrets and proxy, and on Add runs the work off
 * the UI thread. It validates the input, then builds a SteamGuardAccount from the .maFile or from
 * the typed secrets. It logs in through Login_V2, JwtFinalizeLogin and FindApi. Only when all
 * three succeed does it store the guard data and session cookies in the manifest. After that it
 * adds, selects and saves the account on the UI thread and routes back to the main screen. Each
 * checked failure shows a tray notice and returns false before anything is stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Newtonsoft.Json;
using ReactiveUI;
using SteamAuth;
using ZenveNo.Models;

namespace ZenveNo.ViewModels
{
    /// <summary>
    /// The screen that adds a Steam account: login, password, the guard data (a .maFile or its
    /// secrets) and an optional proxy. Adding logs the account in; only an account that logged in
    /// is kept.
    /// </summary>
    public class AddAccountViewModel : ReactiveObject, IRoutableViewModel
    {
        private MainWindowViewModel mainWindowViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get; } = "AddAccountViewModel";

        public string login { get; set; }
        public string password { get; set; }
        string _ma_file;
        /// <summary>
        /// Raises change notifications so the bound path box shows a file picked by ChooseMaFile.
        /// </summary>
        public string ma_file { get => _ma_file; set => this.RaiseAndSetIfChanged(ref _ma_file, value); }
        public string shared_secret { get; set; }
        public string identity_secret { get; set; }
        public string proxy { get; set; }
        /// <summary>
        /// The chosen type_id travels with the account to the proxy handler, which treats 1 as
        /// socks5 and any other id as http.
        /// </summary>
        public List<ProxyType> proxy_types { get; } = new List<ProxyType>
        {
            new ProxyType { type_id = 0, type_name = "http" },
            new ProxyType { type_id = 1, type_name = "socks5" }
        };
        public ProxyType proxy_type { get; set; }

        bool _enable_button = true;
        /// <summary>
        /// Bound to the button so it stays disabled while Add is running.
        /// </summary>
        public bool enable_button { get => _enable_button; set => this.RaiseAndSetIfChanged(ref _enable_button, value); }

        /// <summary>
        /// Going back is offered only when at least one account already exists.
        /// </summary>
        public bool can_go_back => sSetting.Accounts.Count > 0;

        public AddAccountViewModel(MainWindowViewModel screen)
        {
            mainWindowViewModel = screen;
            HostScreen = screen;
            // Defaults to http so proxy_type is never null when the account is built.
            proxy_type = proxy_types[0];
        }

        public void Back()
        {
            mainWindowViewModel.Router.Navigate.Execute(new MainViewModel(mainWindowViewModel));
        }

        public async Task ChooseMaFile()
        {
            var files = await mainWindowViewModel.window.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                FileTypeFilter = new[] { new FilePickerFileType("maFile") { Patterns = new[] { "*.maFile" } } }
            });
            // A cancelled picker returns no files and leaves the previous path in place.
            if (files.Count > 0) ma_file = files[0].Path.LocalPath;
        }

        /// <summary>Logs the account in and keeps it; false (with a notice saying why) adds nothing.</summary>
        public async Task<bool> Add()
        {
            // The finally block re-enables the button even when AddAccount throws.
            enable_button = false;
            try
            {
                // The login calls are synchronous, so they run on a pool thread to keep the window
                // responsive.
                return await Task.Run(AddAccount);
            }
            finally
            {
                enable_button = true;
            }
        }

        async Task<bool> AddAccount()
        {
            // The password is only checked for emptiness, so a password made of spaces passes and
            // is sent untrimmed.
            if (string.IsNullOrWhiteSpace(login) || string.IsNullOrEmpty(password))
            {
                SystemTray.Notifi(Translator.GetText("Enter the login and the password"));
                return false;
            }
            SteamGuardAccount guard;
            try
            {
                // A file path wins over the secret boxes; the typed secrets are used, trimmed,
                // only when the path is blank.
                guard = !string.IsNullOrWhiteSpace(ma_file)
                    ? JsonConvert.DeserializeObject<SteamGuardAccount>(File.ReadAllText(ma_file.Trim()))
                    : new SteamGuardAccount { SharedSecret = shared_secret?.Trim(), IdentitySecret = identity_secret?.Trim() };
            }
            catch (Exception e)
            {
                SystemTray.Notifi(string.Format(Translator.GetText("The guard file cannot be read: {0}"), e.Message));
                return false;
            }
            // The null check also covers a file whose JSON deserializes to null.
            if (string.IsNullOrEmpty(guard?.SharedSecret) || string.IsNullOrEmpty(guard.IdentitySecret))
            {
                SystemTray.Notifi(Translator.GetText("Enter the guard file or the shared and identity secrets"));
                return false;
            }
            // A blank proxy is stored as null, so the HTTP handler uses no proxy.
            var account = new Account
            {
                proxy = string.IsNullOrWhiteSpace(proxy) ? null : proxy.Trim(),
                proxy_type = proxy_type
            };
            string msg;
            // The steps short-circuit: each runs only if the previous one succeeded, and msg holds
            // the reason from the step that failed.
            if (!account.Login_V2(login.Trim(), password, guard.GenerateSteamGuardCode(), out msg, guard) ||
                !account.JwtFinalizeLogin(out msg) || !account.FindApi(out msg))
            {
                SystemTray.Notifi(string.Format(Translator.GetText("The account was not added: {0}"), msg));
                return false;
            }

            // Takes the account name from the login result rather than the typed text.
            guard.AccountName = account.username;
            // sessionid and steamLoginSecure are read directly and must exist after login;
            // steamRememberLogin is optional and becomes null when absent.
            guard.Session = new SessionData(account.proxy, account.proxy_type.type_id)
            {
                SteamID = ulong.Parse(account.steamid),
                SessionID = account.cookies["sessionid"].Value,
                SteamLoginSecure = account.cookies["steamLoginSecure"].Value,
                steamRememberLogin = account.cookies.TryGetValue("steamRememberLogin", out var remember) ? remember.Value : null
            };
            // Writes the guard data into the manifest, whose folder is maFiles inside the data
            // folder.
            sSetting.manifest.SaveAccount(guard, false);

            // Accounts is bound to the UI and the router drives views, so these changes are
            // marshalled to the UI thread.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // The account is added before it is selected and saved, so the written settings
                // include it.
                sSetting.Accounts.Add(account);
                account.SelectFromList();
                sSetting.SaveSetting();
                account.SetStatus(Status.online);
                mainWindowViewModel.Router.Navigate.Execute(new MainViewModel(mainWindowViewModel));
            });
            SystemTray.Notifi(string.Format(Translator.GetText("Account {0} added!"), account.username));
            return true;
        }
    }
}
