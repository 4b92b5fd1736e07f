/*
 * Opens NotificationWindow's yes/no dialog in headless Avalonia. Pressing Yes or No completes
 * ShowAsync's task with that button's result and hides the window. Closing the window completes
 * the task with Close.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Notification.Avalonia.Enums;
using Notification.Avalonia.Messages;
using Xunit;

namespace ZenveNo.Tests
{
    public class NotificationTests
    {
        [AvaloniaTheory]
        [InlineData("Yes", ButtonsResult.Yes)]
        [InlineData("No", ButtonsResult.No)]
        public void YesNoDialogAnswersTheButtonPressed(string button, ButtonsResult expected)
        {
            var dialog = new NotificationWindow("Remove all?", ButtonsType.YesNo);
            var answer = dialog.ShowAsync();
            // The button is picked by its text, so the dialog must have exactly one button with
            // that content.
            var pressed = dialog.GetLogicalDescendants().OfType<Button>().Single(b => (string)b.Content == button);

            pressed.Command.Execute(null);

            // Running the command alone must complete the task at once, with no waiting.
            Assert.True(answer.IsCompleted);
            Assert.Equal(expected, answer.Result);
            Assert.False(dialog.IsVisible);
        }

        [AvaloniaFact]
        public void DismissedDialogAnswersClose()
        {
            var dialog = new NotificationWindow("Remove all?", ButtonsType.YesNo);
            var answer = dialog.ShowAsync();

            dialog.Close();

            Assert.Equal(ButtonsResult.Close, answer.Result);
        }
    }
}
