/*
 * Sets up the headless Avalonia application, with ReactiveUI and the simple theme. The assembly
 * attribute names this class as the application that every AvaloniaFact test runs in.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Themes.Simple;

[assembly: AvaloniaTestApplication(typeof(ZenveNo.Tests.TestApp))]

namespace ZenveNo.Tests
{
    /// <summary>The headless application the [AvaloniaFact] tests run in.</summary>
    public class TestApp : Application
    {
        public override void Initialize() => Styles.Add(new SimpleTheme());

        public static AppBuilder BuildAvaloniaApp() =>
            AppBuilder.Configure<TestApp>().UseReactiveUI().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}
