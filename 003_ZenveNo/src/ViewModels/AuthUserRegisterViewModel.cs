/*
 * Registers a new user. SignUp checks the three fields locally, posts the username and password to
 * the server's Register route, and on success signs in with the credentials the server returns,
 * through the same sSetting.CheckAuthUser path the login view uses. The result leads to the
 * account view, to the login view when that automatic sign-in fails, or to a notification with the
 * view left in place.
 */
using Flurl.Http;
using ReactiveUI;
using System;
using System.Threading.Tasks;
using static sSetting;
using static VMProtect.SDK;

namespace ZenveNo.ViewModels
{
    public class AuthUserRegisterViewModel : ReactiveObject, IRoutableViewModel
    {
        private MainViewModel mainViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get { return "AuthUserRegisterViewModel"; } }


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

        private string _password_again;
        public string password_again
        {
            get => _password_again;
            set => this.RaiseAndSetIfChanged(ref _password_again, value);
        }


        public async Task SignUp()
        {
            try
            {
                // Empty or null fields and mismatched passwords stop before any request is sent;
                // the password comparison is exact and case-sensitive.
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(password_again))
                {

                    SystemTray.Notifi(Translator.GetText(DecryptString("Fill in all fields")), false, 15000);
                    return;
                }
                if (password != password_again)
                {

                    SystemTray.Notifi(Translator.GetText(DecryptString("Password fields do not match")), false, 15000);
                    return;
                }


                ResponseRegisterAuth response_register;

                // The AppLanguage header carries the current language name, as in the other auth
                // requests.
                response_register = await (Updater.app_domain + DecryptString("auth/Register/"))
                                        .WithHeader("AppLanguage", Translator.GetLanguage().name)
                                        .PostJsonAsync(new
                                        {
                                            username = username,
                                            password = password
                                        })
                                        .ReceiveJson<ResponseRegisterAuth>();

                // There are three outcomes: success, an explicit failure with an optional msg, and
                // a null response, which falls through to the generic error.
                if (response_register != null && response_register.success == true)
                {
                    // Signs in with the username and password from data, not the typed ones. If
                    // either is empty, nothing is stored and a generic error is shown; a null data
                    // throws and reaches the catch.
                    if (!string.IsNullOrEmpty(response_register.data.username) && !string.IsNullOrEmpty(response_register.data.password))
                    {
                        SystemTray.Notifi(Translator.GetText(DecryptString("Successfully registered! Trying to log in...")), false, 15000);

                        sSetting.auth_user.username = response_register.data.username;
                        sSetting.auth_user.password = response_register.data.password;
                        // Cleared so that only a hwid set by the following CheckAuthUser counts as
                        // a successful sign-in.
                        sSetting.auth_user.hwid = null;

                        sSetting.CheckAuthUserResponse check_auth_user_response = await sSetting.CheckAuthUser();

                        if (!string.IsNullOrEmpty(sSetting.auth_user.hwid))
                        {
                            mainViewModel.RouterAuth.Navigate.Execute(new AuthUserInfoViewModel(mainViewModel));
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(check_auth_user_response.message))
                            {

                                SystemTray.Notifi(check_auth_user_response.message, false, 15000);
                            }
                            else
                            {

                                SystemTray.Notifi(Translator.GetText(DecryptString("Error. Try logging in again!")), false, 15000);
                            }

                            // A failed automatic sign-in sends the user to the login view, and
                            // auth_user keeps the returned credentials.
                            mainViewModel.RouterAuth.Navigate.Execute(new AuthUserLoginViewModel(mainViewModel));
                        }
                    }
                    else
                    {

                        SystemTray.Notifi(Translator.GetText(DecryptString("Error. Try again later!")), false, 15000);
                    }
                }
                else if (response_register != null && response_register.success == false)
                {
                    if (string.IsNullOrEmpty(response_register?.msg))
                    {

                        SystemTray.Notifi(Translator.GetText(DecryptString("Error. Try again later!")), false, 15000);
                    }
                    else
                    {

                        SystemTray.Notifi(response_register?.msg, false, 15000);
                    }
                }
                else
                {

                    SystemTray.Notifi(Translator.GetText(DecryptString("Error. Try again later!")), false, 15000);
                }
            }
            catch (Exception ex)
            {
                // Network, JSON and null-reference failures all end here as a notification with
                // the exception message.
                SystemTray.Notifi(string.Format(Translator.GetText(DecryptString("Error: {0}")), ex.Message), false, 15000);
            }
        }


        /// <summary>
        /// Returns to the start view through a new AuthUserViewModel.
        /// </summary>
        public void Cancel()
        {
            mainViewModel.RouterAuth.Navigate.Execute(new AuthUserViewModel(mainViewModel));
        }

        public AuthUserRegisterViewModel(MainViewModel screen)
        {
            mainViewModel = screen;
            HostScreen = screen;
        }
    }
}
