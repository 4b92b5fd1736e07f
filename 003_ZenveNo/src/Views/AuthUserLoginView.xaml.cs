/*
 * Code-behind bound to AuthUserLoginViewModel: loads its XAML and joins ReactiveUI activation,
 * with nothing registered for disposal.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    public class AuthUserLoginView : ReactiveUserControl<AuthUserLoginViewModel>
    {
        public AuthUserLoginView()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
        }
    }
}
