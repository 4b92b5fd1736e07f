/*
 * Code-behind for the log screen: loads its XAML and joins ReactiveUI activation, with nothing
 * registered for disposal.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    public class LogView : ReactiveUserControl<LogViewModel>
    {
        public LogView()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
        }
    }
}
