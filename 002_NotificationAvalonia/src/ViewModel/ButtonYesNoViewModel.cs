using System.Reactive;
using Avalonia.Controls;
using Notification.Avalonia.Enums;
using ReactiveUI;

namespace Notification.Avalonia.ViewModel
{
    /// <summary>
    /// Model of ButtonYesNoView: each command records its answer and closes the dialog that shows the buttons.
    /// </summary>
    public class ButtonYesNoViewModel : ReactiveObject
    {
        public ButtonsResult result { get; private set; } = ButtonsResult.Close;
        public ReactiveCommand<Unit, Unit> ClickYes { get; }
        public ReactiveCommand<Unit, Unit> ClickNo { get; }

        public ButtonYesNoViewModel(Window window)
        {
            ClickYes = ReactiveCommand.Create(() => Answer(window, ButtonsResult.Yes));
            ClickNo = ReactiveCommand.Create(() => Answer(window, ButtonsResult.No));
        }

        void Answer(Window window, ButtonsResult answer)
        {
            result = answer;
            window.Close();
        }
    }
}
