/*
 * Code-behind bound to AuthUserInfoViewModel: loads its XAML and joins ReactiveUI activation, with
 * nothing registered for disposal.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    public class AuthUserInfoView : ReactiveUserControl<AuthUserInfoViewModel>
    {
        public AuthUserInfoView()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
        }
    }
}
