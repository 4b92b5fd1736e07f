/*
 * Code-behind bound to AuthUserViewModel: loads its XAML and joins ReactiveUI activation, with
 * nothing registered for disposal.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    public class AuthUserView : ReactiveUserControl<AuthUserViewModel>
    {
        public AuthUserView()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
        }
    }
}
