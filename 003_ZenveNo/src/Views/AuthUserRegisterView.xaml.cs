/*
 * Code-behind bound to AuthUserRegisterViewModel: loads its XAML and joins ReactiveUI activation,
 * with nothing registered for disposal.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    public class AuthUserRegisterView : ReactiveUserControl<AuthUserRegisterViewModel>
    {
        public AuthUserRegisterView()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
        }
    }
}
