using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using System;
using System.IO;
using System.Text;
using System.Threading;
using ZenveNo.ViewModels;
using ZenveNo.Views;

namespace ZenveNo
{
    class Program
    {
        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.
        public static void Main(string[] args)
        {
            try
            {
                BuildAvaloniaApp()
                .Start(AppMain, args);
            }
            catch (Exception ex)
            {
                // Appends without a newline, so consecutive crashes run together; throws if the
                // data folder does not exist.
                File.AppendAllText(Path.Combine(LocalPath.localFolder, "UpdaterCrashLog.txt"), ex.ToString());
            }
        }

        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
        {
            // Registers code page encodings, which .NET Core does not provide by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            return AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .UseReactiveUI()
                .LogToTrace();
        }

        // Your application's entry point. Here you can initialize your MVVM framework, DI
        // container, etc.
        private static void AppMain(Application app, string[] args)
        {
            // Raises the minimum worker thread count to 100 so bursts of queued work start without
            // the pool's gradual ramp-up.
            ThreadPool.SetMinThreads(100, 1);

            var window = new MainWindow
            {
                DataContext = new MainWindowViewModel()
            };

            app.Run(window);
        }
    }
}
