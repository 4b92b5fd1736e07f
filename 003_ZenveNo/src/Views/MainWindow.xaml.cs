using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    /// <summary>
    /// The program's window: it hosts MainWindowViewModel's Router, and its size follows
    /// sSetting.WindowSettings. Closing it writes the settings, so the account switches set since the last write are kept.
    /// </summary>
    public class MainWindow : ReactiveWindow<MainWindowViewModel>
    {
        public MainWindow()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
            DataContext = new MainWindowViewModel(this);
            Closed += (sender, e) => sSetting.SaveSetting();
        }
    }
}
