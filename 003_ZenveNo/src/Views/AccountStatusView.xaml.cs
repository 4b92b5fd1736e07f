/*
 * Code-behind for the account status panel: loads its XAML and joins ReactiveUI activation, with
 * nothing registered for disposal.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    public class AccountStatusView : ReactiveUserControl<AccountStatusViewModel>
    {
        public AccountStatusView()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
        }
    }
}
