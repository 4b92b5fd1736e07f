using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Notification.Avalonia.Enums;
using Notification.Avalonia.ViewModel;
using Notification.Avalonia.Views;

namespace Notification.Avalonia.Messages
{
    /// <summary>
    /// The dialog: a text with the buttons its ButtonsType asks for. Result is the answer chosen,
    /// Close while none is (also when the dialog is dismissed unchosen).
    /// </summary>
    public class NotificationWindow : Window
    {
        readonly ButtonYesNoViewModel yesNo;
        ButtonsResult okResult = ButtonsResult.Close;

        public ButtonsResult Result => yesNo?.result ?? okResult;

        public NotificationWindow(string text, ButtonsType buttons = ButtonsType.Ok, string title = "Notification")
        {
            Title = title;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            CanResize = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(Color.Parse("#1f252e"));

            Control buttonsView;
            if (buttons == ButtonsType.YesNo)
            {
                yesNo = new ButtonYesNoViewModel(this);
                buttonsView = new ButtonYesNoView { DataContext = yesNo };
            }
            else
            {
                var ok = new Button { Content = "Ok", HorizontalAlignment = HorizontalAlignment.Center, MinWidth = 80 };
                ok.Click += (s, e) => { okResult = ButtonsResult.Ok; Close(); };
                buttonsView = ok;
            }

            Content = new StackPanel
            {
                Margin = new Thickness(15),
                Spacing = 15,
                Children =
                {
                    new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White },
                    buttonsView
                }
            };
        }

        /// <summary>Shows the dialog (modal to owner when one is given) and gives the answer once it closes.</summary>
        public Task<ButtonsResult> ShowAsync(Window owner = null)
        {
            var answer = new TaskCompletionSource<ButtonsResult>();
            Closed += (s, e) => answer.TrySetResult(Result);
            if (owner != null) ShowDialog(owner);
            else Show();
            return answer.Task;
        }
    }
}
