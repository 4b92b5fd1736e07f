/*
 * Names notification kinds; None, as value 0, is the enum's default.
 */
namespace Notification.Avalonia.Enums
{
    public enum NotificationType
    {
        None,
        Ok,
        YesNo,
        Input
    }
}
