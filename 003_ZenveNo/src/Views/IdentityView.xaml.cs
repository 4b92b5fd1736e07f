/*
 * Code-behind for the bot-name screen: loads its XAML and joins ReactiveUI activation, with
 * nothing registered for disposal.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    public class IdentityView : ReactiveUserControl<IdentityViewModel>
    {
        public IdentityView()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
        }
    }
}
