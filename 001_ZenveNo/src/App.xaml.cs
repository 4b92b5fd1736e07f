/*
 * Avalonia application class whose Initialize loads the matching XAML markup into this instance.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ZenveNo.Views;

namespace ZenveNo
{
    public class App : Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

    }
}
