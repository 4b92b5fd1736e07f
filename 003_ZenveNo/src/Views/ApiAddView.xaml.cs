/*
 * Code-behind for the marketplace-key screen: loads its XAML and joins ReactiveUI activation, with
 * nothing registered for disposal.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    public class ApiAddView : ReactiveUserControl<ApiAddViewModel>
    {
        public ApiAddView()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
        }
    }
}
