/*
 * Code-behind for the main screen: loads its XAML and joins ReactiveUI activation, with nothing
 * registered for disposal.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    public class MainView : ReactiveUserControl<MainViewModel>
    {
        public MainView()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
        }
    }
}
