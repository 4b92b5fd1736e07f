/*
 * Main window code-behind that loads its XAML, starts a window drag on presses in the top 70
 * pixels, and has handlers to exit or minimize.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using System;
using ZenveNo.ViewModels;

namespace ZenveNo.Views
{
    public class MainWindow : ReactiveWindow<MainWindowViewModel>
    {
        public MainWindow()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
            this.PointerPressed += MainWindow_PointerPressed;
        }

        private void MainWindow_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // GetPosition(null) is measured from the window's top-left corner, so only presses
            // near the top edge move the window.
            if (e.GetPosition(null).Y < 70)
                this.BeginMoveDrag(e);
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the whole process, not just this window.
            Environment.Exit(0);
        }

        private void Hide(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
