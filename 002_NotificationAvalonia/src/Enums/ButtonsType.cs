/*
 * Names two button layouts: a lone Ok, or a Yes/No pair.
 */
namespace Notification.Avalonia.Enums
{
    public enum ButtonsType
    {
        Ok,
        YesNo
    }
}
