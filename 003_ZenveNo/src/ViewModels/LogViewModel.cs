/*
 * A routable view model that shows one of the selected account's two log collections, picked at
 * construction, and lets the view clear it, open the local folder or go to the account status
 * view.
 */
using DynamicData.Binding;
using ReactiveUI;
using System.Diagnostics;
using ZenveNo.Util;
using ZenveNo.ViewModels;

namespace ZenveNo.ViewModels
{
    public class LogViewModel : ReactiveObject, IRoutableViewModel, Splat.IEnableLogger
    {
        public void GoStatus()
        {
            // Passes the same MainViewModel on, so the status view keeps the same host screen.
            HostScreen.Router.Navigate.Execute(new AccountStatusViewModel(this.mainViewModel));
        }

        private MainViewModel mainViewModel { get; }

        public IScreen HostScreen { get; }

        public string UrlPathSegment { get; }

        public string title { get; set; }

        public ObservableCollectionExtended<Log> logs { get; set; }

        public void OpenFolder()
        {
            // UseShellExecute lets the shell open a folder path, which a direct process start
            // cannot run.
            Process.Start(new ProcessStartInfo
            {
                FileName = LocalPath.localFolder,
                UseShellExecute = true
            });
        }
        

        public void ClearLog()
        {
            // Empties the collection the constructor took from the account.
            logs.Clear();
        }

        public LogViewModel(MainViewModel screen, bool AcceptsLog)
        {
            this.mainViewModel = screen;
            this.HostScreen = screen;
            // True selects AcceptsLog and its title, and the early return keeps the SendsLog
            // assignments below from overwriting them.
            if (AcceptsLog)
            {
                this.logs = sSetting.SelectedAccount.Account.AcceptsLog;
                this.title = Translator.GetText("Accept error logs");
                return;
            }
            this.logs = sSetting.SelectedAccount.Account.SendsLog;
            this.title = Translator.GetText("Send error logs");
        }
    }
}
