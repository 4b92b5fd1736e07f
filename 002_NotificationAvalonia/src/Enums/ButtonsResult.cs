/*
 * Lists possible button outcomes; Close, as value 0, is the default.
 */
namespace Notification.Avalonia.Enums
{
    public enum ButtonsResult
    {
        Close,
        Ok,
        Yes,
        No
    }
}
