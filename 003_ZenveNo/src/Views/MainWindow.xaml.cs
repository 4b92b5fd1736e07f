using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    /// <summary>
    /// The program's window: it hosts MainWindowViewModel's Router, and its size follows
    /// sSetting.WindowSettings.
    /// </summary>
    public class MainWindow : ReactiveWindow<MainWindowViewModel>
    {
        public MainWindow()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
            DataContext = new MainWindowViewModel(this);
        }
    }
}
