/*
 * Code-behind for the guard-code screen: loads its XAML and joins ReactiveUI activation, with
 * nothing registered for disposal.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    public class SdaView : ReactiveUserControl<SdaViewModel>
    {
        public SdaView()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
        }
    }
}
