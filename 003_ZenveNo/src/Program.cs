/*
 * Entry point: sets up NLog file logging, then starts the Avalonia desktop application with App.
 * An exception that escapes the UI loop is logged as fatal before it ends the process.
 */
using System;
using System.IO;
using Avalonia;
using Avalonia.ReactiveUI;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace ZenveNo
{
    class Program
    {
        public static Logger logger = LogManager.GetLogger("Program");

        [STAThread]
        public static void Main(string[] args)
        {
            // One log file per logger (the program's, each account's) under <data folder>/logs/.
            var config = new LoggingConfiguration();
            // Only Info through Fatal reach the file; Debug and Trace entries are dropped.
            config.AddRule(LogLevel.Info, LogLevel.Fatal, new FileTarget("logs")
            {
                FileName = Path.Combine(LocalPath.localFolder, "logs", "${logger}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${message} ${exception:format=tostring}"
            });
            // Assigning the configuration also applies it to loggers obtained earlier, such as the
            // static logger above.
            LogManager.Configuration = config;

            try
            {
                BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
            }
            catch (Exception ex)
            {
                logger.Fatal(ex, "Main");
                // Rethrowing after the log entry keeps the crash and its exit code as they would
                // be without the catch.
                throw;
            }
        }

        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .UseReactiveUI()
                .LogToTrace();
        }
    }
}
