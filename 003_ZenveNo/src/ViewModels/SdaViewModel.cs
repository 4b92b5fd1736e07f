/*
 * Shows the selected account's current Steam Guard code and how many seconds it stays valid,
 * updated once a second by a timer. Each tick reads the Steam-aligned time, computes the position
 * inside the current 30-second window and generates the code for that time. The page is hosted by
 * MainViewModel, which serves as its IScreen. The auto-accept switch writes straight through to
 * the selected account.
 */
using Avalonia;
using ReactiveUI;
using SteamAuth;
using System;
using System.Threading.Tasks;
using System.Timers;
using ZenveNo.Contexts;

namespace ZenveNo.ViewModels
{
    public class SdaViewModel: ReactiveObject, IRoutableViewModel
    {
        private MainViewModel mainViewModel { get; }

        public IScreen HostScreen { get; }

        // The unique identifier to determine the URL path for this VM.
        public string UrlPathSegment { get; } = "SdaViewModel";

        string _guardCode = Translator.GetText("Loading");
        public string guardCode { get => _guardCode; set => this.RaiseAndSetIfChanged(ref _guardCode, value); }

        int _progress = 30;
        public int progress { get => _progress; set => this.RaiseAndSetIfChanged(ref _progress, value); }

        /// <summary>
        /// Reads and writes whichever account is selected at that moment and raises no change
        /// notification, so the view does not learn about changes made elsewhere.
        /// </summary>
        public bool auto_accept
        {
            get
            {
                return sSetting.SelectedAccount.Account.auto_accept;
            }
            set
            {
                sSetting.SelectedAccount.Account.auto_accept = value;
            }
        }

        public async Task Copy()
        {
            try
            {
                // The clipboard is taken from the main window of the classic desktop lifetime;
                // under any other lifetime the cast throws and the error message is shown.
                await ((Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)Application.Current.ApplicationLifetime).MainWindow.Clipboard.SetTextAsync(guardCode);
                SystemTray.Notifi(Translator.GetText("Guard Code was successfully copied!"), false);
            }
            catch(Exception)
            {
                SystemTray.Notifi(Translator.GetText("Error when copying"), false);
            }
        }

        Timer GuardTimer = new Timer();

        public SdaViewModel(MainViewModel screen)
        {
            mainViewModel = screen;
            HostScreen = screen;

            GuardTimer.Elapsed += GuardTimer_Elapsed;
            GuardTimer.AutoReset = true;
            GuardTimer.Interval = 1000;
            GuardTimer.Start();
        }

        /// <summary>
        /// Ticks are skipped until an account with a guard account is selected. The time call
        /// blocks the timer thread until it returns.
        /// </summary>
        private void GuardTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (sSetting.SelectedAccount?.Account?.steamGuardAccount == null)
            {
                return;
            }

            long steamTime = TimeAligner.GetSteamTimeAsync().Result;
            long currentSteamChunk = steamTime / 30L;
            // Despite the name, this is the number of seconds already passed in the current
            // 30-second window: for steamTime 1000, the window starts at 33 * 30 = 990, giving 10.
            int secondsUntilChange = (int)(steamTime - (currentSteamChunk * 30L));

            // Seconds left before the code changes: 30 - 10 = 20 in the example above. The code is
            // regenerated on every tick, so a new code appears as soon as the window rolls over.
            progress = 30 - secondsUntilChange;
            guardCode = sSetting.SelectedAccount.Account.steamGuardAccount.GenerateSteamGuardCodeForTime(steamTime);
        }
    }
}
