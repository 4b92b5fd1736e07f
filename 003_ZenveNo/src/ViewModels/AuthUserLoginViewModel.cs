/*
 * Signs a user in from typed credentials. SignIn copies them into the shared sSetting.auth_user,
 * asks sSetting.CheckAuthUser to validate them, and moves the auth router to the account view only
 * when a hardware id comes back.
 */
using Avalonia.Threading;
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;
using static sSetting;
using static VMProtect.SDK;

namespace ZenveNo.ViewModels
{
    public class AuthUserLoginViewModel : ReactiveObject, IRoutableViewModel
    {
        private MainViewModel mainViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get { return "AuthUserLoginViewModel"; } }


        private string _username;
        public string username
        {
            get => _username;
            set => this.RaiseAndSetIfChanged(ref _username, value);
        }

        private string _password;
        public string password
        {
            get => _password;
            set => this.RaiseAndSetIfChanged(ref _password, value);
        }


        public async Task SignIn()
        {
            try
            {
                sSetting.auth_user.username = username;
                sSetting.auth_user.password = password;
                // Clearing hwid first means a non-empty hwid after CheckAuthUser can only have
                // come from this check, so an earlier value cannot pass the test below.
                sSetting.auth_user.hwid = null;

                sSetting.CheckAuthUserResponse check_auth_user_response = await sSetting.CheckAuthUser();

                if (!string.IsNullOrEmpty(sSetting.auth_user.hwid))
                {
                    mainViewModel.RouterAuth.Navigate.Execute(new AuthUserInfoViewModel(mainViewModel));
                }
                else
                {
                    // On failure the typed credentials stay in auth_user. The server's message is
                    // shown if present, and a generic error otherwise.
                    if (!string.IsNullOrEmpty(check_auth_user_response.message))
                    {

                        SystemTray.Notifi(check_auth_user_response.message, false, 15000);
                    }
                    else
                    {

                        SystemTray.Notifi(Translator.GetText(DecryptString("Error. Try again later!")), false, 15000);
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the check are reported with their message, and the view stays in
                // place.
                SystemTray.Notifi(string.Format(Translator.GetText(DecryptString("Error: {0}")), ex.Message), false, 15000);
            }
        }


        /// <summary>
        /// Returns to the start view without changing auth_user.
        /// </summary>
        public void Cancel()
        {
            mainViewModel.RouterAuth.Navigate.Execute(new AuthUserViewModel(mainViewModel));
        }

        public AuthUserLoginViewModel(MainViewModel screen)
        {
            mainViewModel = screen;
            HostScreen = screen;
        }
    }
}
