using System;
using System.IO;
using Avalonia;
using Avalonia.Threading;
using NetCoreAudio;
using Notification.Avalonia.Messages;

namespace ZenveNo
{
    /// <summary>
    /// The program's notices: each is logged and, while the program's window runs, shown in a
    /// Notification.Avalonia dialog that closes itself after timeout ms. sound plays the notice sound.
    /// </summary>
    public static class SystemTray
    {
        static readonly Player player = new Player();

        public static void Notifi(string text, bool sound = false, int timeout = 5000)
        {
            Program.logger.Info("Notifi: " + text);
            if (sound)
            {
                player.Play(Path.Combine(LocalPath.locationFolder, "notification.wav"));
            }
            if (Application.Current == null) return;
            Dispatcher.UIThread.Post(() =>
            {
                var window = new NotificationWindow(text);
                window.Show();
                DispatcherTimer.RunOnce(window.Close, TimeSpan.FromMilliseconds(timeout));
            });
        }
    }
}
