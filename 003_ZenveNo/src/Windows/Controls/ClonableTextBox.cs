/*
 * A text box where Ctrl+C alone copies just the selected text to the top-level clipboard and marks
 * the key handled. Any other modifier combination falls through to the base handler.
 */
using Avalonia;
using Avalonia.Input;

namespace ZenveNo.Windows.Controls
{
    public class ClonableTextBox : Avalonia.Controls.TextBox
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.C && e.KeyModifiers == KeyModifiers.Control)
            {
                Avalonia.Controls.TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(SelectedText);
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
    }
}
