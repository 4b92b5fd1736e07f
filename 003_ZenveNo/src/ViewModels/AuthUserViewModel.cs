/*
 * Start view of the auth flow. SignIn and SignUp navigate MainViewModel.RouterAuth to a new login
 * or registration view model, and GetDocs opens the documentation page.
 */
using Avalonia.Threading;
using ReactiveUI;
using System.Reactive;
using static sSetting;

namespace ZenveNo.ViewModels
{
    public class AuthUserViewModel : ReactiveObject, IRoutableViewModel
    {
        private MainViewModel mainViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get { return "AuthUserViewModel"; } }


        public void SignIn()
        {
            mainViewModel.RouterAuth.Navigate.Execute(new AuthUserLoginViewModel(mainViewModel));
        }

        public void SignUp()
        {
            mainViewModel.RouterAuth.Navigate.Execute(new AuthUserRegisterViewModel(mainViewModel));
        }

        public void GetDocs()
        {
            var psi = new System.Diagnostics.ProcessStartInfo();
            // Shell execution lets the operating system open the address in the default browser
            // instead of starting it as a program.
            psi.UseShellExecute = true;
            psi.FileName = "https://trading-bot-docs.example/docs/en/doc3";
            System.Diagnostics.Process.Start(psi);
        }

        public AuthUserViewModel(MainViewModel screen)
        {
            mainViewModel = screen;
            HostScreen = screen;
        }
    }
}
